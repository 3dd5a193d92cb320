using System;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace PAdESClientSideSigner
{
    /// <summary>
    /// Custom validator of remote TLS/SSL certificates. This class allows
    /// to override default certificate validation procedure by using a delegate.
    /// </summary>
    /// <remarks>
    /// Attention! Validation override is <strong>global</strong>, a process-wide setting that cannot be
    /// scoped down to a specific <see cref="T:System.Net.WebRequest" /> instance.
    /// This class is <strong>thread-safe</strong>.
    /// </remarks>
    public static class SSLValidator
    {
        /// <summary>
        /// <see cref="P:System.Net.ServicePointManager.Expect100Continue" />
        /// </summary>
        private static bool _expect100Continue = true;

        /// <summary>
        /// Original value of <see cref="P:System.Net.ServicePointManager.CheckCertificateRevocationList" />
        /// overriden when <see cref="M:PAdESClientSideSigner.SSLValidator.OverrideValidation" />
        /// starts.
        /// </summary>
        private static bool _checkCertificateRevocationList;

        /// <summary>
        /// Original <see cref="P:System.Net.ServicePointManager.ServerCertificateValidationCallback" />
        /// overriden when <see cref="M:PAdESClientSideSigner.SSLValidator.OverrideValidation" />
        /// starts.
        /// </summary>
        private static RemoteCertificateValidationCallback _orgCallback;

        /// <summary>
        /// Original value of <see cref="P:System.Net.ServicePointManager.DefaultConnectionLimit" />
        /// overriden when <see cref="M:PAdESClientSideSigner.SSLValidator.OverrideValidation" />
        /// starts.
        /// </summary>
        private static int _defaultConnectionLimit;

        /// <summary>
        /// <c>true</c> when validation is overriden,
        /// <c>false</c> when the original validation is used.
        /// </summary>
        private static bool _override;

        /// <summary>
        /// Sync object for coordinated multi-threaded access
        /// to <see cref="M:PAdESClientSideSigner.SSLValidator.OverrideValidation" />
        /// and <see cref="M:PAdESClientSideSigner.SSLValidator.RestoreValidation" />.
        /// </summary>
        private static readonly SemaphoreSlim _sync = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Overrides validation of SSL/TLS certificates.
        /// The returned context restores the original .NET validation procedure when it is disposed,
        /// e.g. at the end of a <c>using</c> block.
        /// After validation has been overriden, call <see cref="M:PAdESClientSideSigner.SSLValidator.RestoreValidation" />
        /// once you've completed your operation (possibly asynchronous)
        /// to restore the original validation procedure.
        /// Never leave validation overridden or any other requests in the host process will fail!
        /// </summary>
        /// <param name="expect100Continue">Initial value of <see cref="P:System.Net.ServicePointManager.Expect100Continue" />
        /// when the validation is overriden (eg. when <see cref="M:PAdESClientSideSigner.SSLValidator.OverrideValidation" /> starts).
        /// The original value is restored by <see cref="M:PAdESClientSideSigner.SSLValidator.RestoreValidation" />.</param>
        /// <returns>Context that implements <see cref="T:System.IDisposable" />.
        /// Use the context to automatically restore the original validator in <c>using</c> block.</returns>
        public static IDisposable OverrideValidation(bool expect100Continue = false)
        {
            // Waits up to three minutes for the single permit. The permit stays held until
            // RestoreValidation releases it, so overrides never nest and a second caller blocks
            // until the first one restores.
            if (!_sync.Wait(TimeSpan.FromMinutes(3.0)))
            {
                throw new TimeoutException("Cannot override SSL validation!");
            }
            // The current global settings are saved only after the permit is taken, so the saved
            // values are always the ones from before the override and RestoreValidation puts
            // exactly these back.
            _orgCallback = ServicePointManager.ServerCertificateValidationCallback;
            _defaultConnectionLimit = ServicePointManager.DefaultConnectionLimit;
            _expect100Continue = ServicePointManager.Expect100Continue;
            _checkCertificateRevocationList = ServicePointManager.CheckCertificateRevocationList;

            // The replacement callback still accepts only certificates with no policy errors. It
            // adds logging of the subject, and the certificate may be null, which is why ?. is
            // used.
            ServicePointManager.ServerCertificateValidationCallback = delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
            {
                PAdESClientSideSigner.Logger.Logger.WriteLog("Found certificate: " + certificate?.Subject, false);
                return sslPolicyErrors == SslPolicyErrors.None;
            };
            // These three settings stay in force process-wide for every request until
            // RestoreValidation runs, not just for the caller's request.
            ServicePointManager.DefaultConnectionLimit = 2;
            ServicePointManager.Expect100Continue = expect100Continue;
            ServicePointManager.CheckCertificateRevocationList = false;
            _override = true;
            return new Context();
        }

        /// <summary>
        /// Restores validation of SSL/TLS certificates to the state
        /// before <see cref="M:PAdESClientSideSigner.SSLValidator.OverrideValidation" /> was called.
        /// Always call this method as soon as your request (possibly asynchronous) completes.
        /// </summary>
        public static void RestoreValidation()
        {
            // Only an active override is restored and released. A call without an override, or a
            // second call, does nothing, so the semaphore (max count 1) is never released twice.
            if (_override)
            {
                ServicePointManager.ServerCertificateValidationCallback = _orgCallback;
                ServicePointManager.DefaultConnectionLimit = _defaultConnectionLimit;
                ServicePointManager.Expect100Continue = _expect100Continue;
                ServicePointManager.CheckCertificateRevocationList = _checkCertificateRevocationList;
                _override = false;
                _sync.Release();
            }
        }

        /// <summary>
        /// Returned by OverrideValidation so that a using block restores the settings and releases
        /// the permit exactly once.
        /// </summary>
        private sealed class Context : IDisposable
        {
            private bool _disposed;

            public void Dispose()
            {
                // A second Dispose is a no-op. _disposed is set even when RestoreValidation threw
                // SynchronizationLockException, which is swallowed here.
                if (!_disposed)
                {
                    try
                    {
                        SSLValidator.RestoreValidation();
                    }
                    catch (SynchronizationLockException)
                    {
                    }
                    _disposed = true;
                }
            }
        }
    }
}
