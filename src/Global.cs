/*
 * Holds one process-wide service provider, set once by Init, and resolves standard services from
 * it on each access. Every member except IsInitialized goes through Services, so all of them throw
 * InvalidOperationException until Init has run. The shared ImageCache is built once, on first
 * access, with a logger from the provider, so Init must come first.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.DependencyInjection;
using System;
using ZenriVel.DotNetShared.OS.Interfaces;

namespace ZenriVel.DotNetShared
{
    [CLSCompliant(false)]
    public static class Global
    {
        #region Standard services

        private const string NotInitialized = "Global not initialized";

        private static IServiceProvider services;

        public static void Init(IServiceProvider sp)
        {
            // A second Init throws even when it passes the same provider, so the provider cannot
            // be swapped after start-up.
            if (services != null)
            {
                throw new InvalidOperationException("Already initialized");
            }

            services = sp;
        }

        public static bool IsInitialized => services != null;

        public static IServiceProvider Services => services ?? throw new InvalidOperationException(NotInitialized);

        public static ILoggerFactory LogFactory => Services.GetRequiredService<ILoggerFactory>();

        public static ILORPath RALLEREXPath => Services.GetRequiredService<ILORPath>();

        #endregion Standard services

        #region Shared services

        public static ImageCache ImageCache => LazyImageCache.Value;
        /// <summary>
        /// The default Lazy mode runs the factory once across threads and keeps any exception it
        /// throws, so touching ImageCache before Init leaves it failing on every later access.
        /// </summary>
        private static readonly Lazy<ImageCache> LazyImageCache = new(() => new ImageCache(LogFactory.CreateLogger<ImageCache>()));

        #endregion Shared services
    }
}
