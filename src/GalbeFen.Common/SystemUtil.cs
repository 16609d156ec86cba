using System;
using System.Management;

namespace GalbeFen.Common
{
    public static class SystemUtil
    {

        /// <summary>
        /// Creates a system restore point. Restore Point Types used in restore point creation can have one of the following values: 
        /// 0 = APPLICATION_INSTALL, 
        /// 1 = APPLICATION_UNINSTALL, 
        /// 10 = DEVICE_DRIVER_INSTALL, 
        /// 12 = MODIFY_SETTINGS, 
        /// 13 = CANCELLED_OPERATION.
        /// </summary>
        public static int CreateRestorePoint(string restorePointName, int restorePointType) {
            int retVal = 0;

            try {
                // The SystemRestore class lives in root\default, not root\cimv2.
                ManagementScope scope = new ManagementScope("\\\\localhost\\root\\default");
                ManagementPath path = new ManagementPath("SystemRestore");
                ObjectGetOptions options = new ObjectGetOptions();
                ManagementClass systemRestore = new ManagementClass(scope, path, options);
                ManagementBaseObject inParams = systemRestore.GetMethodParameters("CreateRestorePoint");

                inParams["Description"] = restorePointName;
                // 100 is BEGIN_SYSTEM_CHANGE.
                inParams["EventType"] = 100; //Tells that system restore point do not create an complete restore 
                inParams["RestorePointType"] = restorePointType;
                ManagementBaseObject outParams = systemRestore.InvokeMethod("CreateRestorePoint", inParams, null);

                // 0 means success, a nonzero value is a system error code, and -1 means the WMI
                // call itself failed.
                int.TryParse(outParams["ReturnValue"].ToString(), out retVal);
            } catch(Exception) {
                retVal = -1;
            }
            return retVal;
        }
    }
}
