/*
 * Event codes in the logging namespace: zero is DEVELOPER_DEFINIED and one is PADES_SZAMLAZAS.
 */
namespace PAdESClientSideSigner.Logger
{
    public enum Events
    {
        DEVELOPER_DEFINIED = 0,
        PADES_SZAMLAZAS = 1
    }
}
