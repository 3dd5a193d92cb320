// ReSharper disable RedundantAssignment
// ReSharper disable UseObjectOrCollectionInitializer
// ReSharper disable LocalizableElement

namespace PAdESClientSideSigner;

public class UsbKeyDevice
{
    public string Status { get; private set; } = null!;
    public string UsbType { get; private set; } = null!;
    public string FriendlyName { get; } = null!;
}
