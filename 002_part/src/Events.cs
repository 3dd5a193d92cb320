namespace PAdESClientSideSigner.Logger;

public enum Events
{
    DEVELOPER_DEFINIED,
    PADES_SZAMLAZAS
}
