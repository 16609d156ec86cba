using System;

namespace LANTorrent.Tests
{
    internal static class NewDomain
    {
        /// <summary>
        /// Runs the callback in an application domain of its own, where what the runtime reads once
        /// per domain (config files, settings) is read anew, and gives what it left as "result".
        /// </summary>
        public static object Run(CrossAppDomainDelegate callback, string configurationFile = null)
        {
            var setup = new AppDomainSetup {
                ApplicationBase = AppDomain.CurrentDomain.BaseDirectory,
                ConfigurationFile = configurationFile ?? AppDomain.CurrentDomain.SetupInformation.ConfigurationFile
            };
            AppDomain domain = AppDomain.CreateDomain("NewDomain", null, setup);
            try {
                domain.DoCallBack(callback);
                return domain.GetData("result");
            } finally {
                AppDomain.Unload(domain);
            }
        }
    }
}
