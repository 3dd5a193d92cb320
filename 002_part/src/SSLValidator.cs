using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

// ReSharper disable UseObjectOrCollectionInitializer

namespace PAdESClientSideSigner;

public static class SSLValidator
{
    private sealed class Context : IDisposable
    {
        public void Dispose()
        {
        }
    }
}
