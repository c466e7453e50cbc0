/*
 * Lazily created singleton that runs the packet comparison command and logs any exception instead
 * of letting it propagate to the caller. The outer null check skips the lock once the instance
 * exists. The inner check stops two threads that both saw null from each creating an instance. The
 * log service is resolved when the instance is constructed.
 */
using System;
using SyroVel.C3DData.Commands;



namespace SyroVel.Services
{
    public sealed class PktService : IPktService
    {
        private readonly ILogService _logService = App.GetService<ILogService>();

        #region Singleton

        private static readonly object thisLock = new();

        private static PktService? instance = null;

        public static PktService Instance
        {
            get
            {
                if (instance is null)
                {
                    lock (thisLock)
                    {
                        if (instance is null)
                        {
                            instance = new PktService();
                        }
                    }
                }

                return instance;
            }
        }

        private PktService()
        {
        }

        #endregion
        public void CompareLocalPktWithRemoteData()
        {
            try
            {
                PktCMD.ServiceExecute();
            }
            catch (Exception ex)
            {
                _logService.Err("CompareLocalPktWithRemoteData: " + ex.Message + "\r\nPress <Enter>");
            }

        }
    }
}
