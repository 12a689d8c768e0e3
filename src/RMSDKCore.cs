using System;
using SentinelRMSCore;
using SentinelRMSCore.Interface;
using SentinelRMSCore.RMSException;
using SentinelRMSCore.Structs;

namespace SentinelRMSCore
{
    public partial class RMSDKCore
    {
        #region LSMS API

        /*
         * License server management system methods
         */
        /// <summary>
        ///  Set the state of “Automatically grant license if user exceeds total (allowed + grace)” option using programming
        /// </summary>
        /// <param name="state"> value = 1, enables the option 
        ///                      Value = 0, disables the option 
        ///                      value = -1, retrieves the current state.This parameter is ignored if any of the above values are not passed and current state is not modified or retrieved.</param>
        /// <returns>unsigned int (SL_SUCCESS if successful; an error code if unsuccessful; with state -1, the current state, 1 or 0)</returns>
        public uint VLSsetGraceRequestFlag(int state)
        {
            // Starts at 0 so the general catch can tell whether the native call returned a status
            // before the failure.
            uint api_status = 0;
            try
            {
                // With -1 the current state is only read, and the native call answers it (1 or 0)
                // in place of a status, so a 1 is returned to the caller, not thrown.
                api_status = LSAPI.VLSsetGraceRequestFlag(state);
                if (api_status == 0 || (state == -1 && api_status == 1))
                    return api_status;
                else
                    throw new RMSLicenseCoreException(api_status, GetErrorMsgString(api_status));
            }
            catch (RMSLicenseCoreException ex)
            {
                // A failure thrown inside the try lands here, so the suffix is added exactly once.
                // A status of 5 with message "M" reaches the caller as code 5 and message
                // "M:VLSsetGraceRequestFlag".
                throw new RMSLicenseCoreException(ex.getErrorCode(), ex.getErrorMessage() + ":" + "VLSsetGraceRequestFlag");
            }
            catch (System.Exception generalEx)
            {
                // A nonzero status means the native call returned and the failure came afterwards,
                // as when building the message fails, so the native code is kept. Otherwise the
                // call itself threw, such as a missing library or entry point, and 501 is reported
                // instead.
                if (api_status != 0)
                    throw new RMSLicenseCoreException(api_status, generalEx.ToString() + ":" + "VLSsetGraceRequestFlag");
                else
                    throw new RMSLicenseCoreException(501, generalEx.ToString() + ":" + "VLSsetGraceRequestFlag");
            }
        }

        /// <summary>
        /// Determines if the code is running on a virtual machine.This should be called once per program process execution.
        /// </summary>
        /// <param name="vm_info">
        /// int *    is_virtual	    - output (flag VLS_TRUE, if running on VM, VLS_FALSE otherwise)
        /// int *    num_manufacturers - output
        /// int *    num_products	- output
        /// char **  manufacturers	    - output
        /// char **  products	    - output
        /// </param>
        /// <returns>unsigned int (SL_SUCCESS if successful; an error code if unsuccessful</returns>
        public uint VLSisVirtualMachine(ref VLSVMInfo vm_info)
        {
            uint api_status = 0;
            try
            {
                // The native call fills vm_info through the reference, and the caller reads the
                // results from it only after a zero status.
                api_status = LSAPI.VLSisVirtualMachine(ref vm_info);
                if (api_status == 0)
                    return api_status;
                else
                    throw new RMSLicenseCoreException(api_status, GetErrorMsgString(api_status));
            }
            catch (RMSLicenseCoreException ex)
            {
                throw new RMSLicenseCoreException(ex.getErrorCode(), ex.getErrorMessage() + ":" + "VLSisVirtualMachine");
            }
            catch (System.Exception generalEx)
            {
                // A nonzero status keeps the native code, while a failure before the call returned
                // is reported as 501.
                if (api_status != 0)
                    throw new RMSLicenseCoreException(api_status, generalEx.ToString() + ":" + "VLSisVirtualMachine");
                else
                    throw new RMSLicenseCoreException(501, generalEx.ToString() + ":" + "VLSisVirtualMachine");
            }
        }

        /// <summary>
        ///  Returns the machineID of the system (usually it is the MAC address of the NIC card). A lock selector is returned and must be passed into other API calls.
        /// </summary>
        /// <param name="server_name">COMPULSARY : usually 0 will be passed.If remote license server is used then, the port@host,the port@ipaddress or the VLS_SAME_AS_SERVER </param>
        /// <param name="lock_selector_in">COMPULSARY : usually 0 will be passed.</param>
        /// <param name="machineID">OUTPUT : Machine ID of the retrivable machine</param>
        /// <param name="lock_selector_out">OUTPUT : return index for the available license server machine Id list.</param>
        /// <param name="flag">COMPULSARY : usually 0 will be passed.</param>
        /// <param name="index">COMPULSARY : starting at index 0, return the nth available, non-zero MAC address on the machine</param>
        /// <returns>unsigned int (SL_SUCCESS if successful; an error code if unsuccessful)</returns>
        public uint VLSgetNumberedMachineIDExt(string server_name, uint lock_selector_in, ref VLSmachineID machineID, ref uint lock_selector_out, int flag, int index)
        {
            uint api_status = 0;
            try
            {
                // On success the machine ID and the lock selector are written back through the
                // references, and that selector must be passed into later calls.
                api_status = LSAPI.VLSgetNumberedMachineIDExt(server_name, lock_selector_in, ref machineID, ref lock_selector_out, flag, index, 0);
                // Status 211 is returned to the caller instead of thrown, so callers must check
                // for it themselves, for example when looping over index to list every machine ID.
                // The trailing 0 is an extra native argument this wrapper always fixes and never
                // exposes.
                if (api_status == 0 || api_status == 211)
                    return api_status;
                else
                    throw new RMSLicenseCoreException(api_status, GetErrorMsgString(api_status));
            }
            catch (RMSLicenseCoreException ex)
            {
                throw new RMSLicenseCoreException(ex.getErrorCode(), ex.getErrorMessage() + ":" + "VLSgetNumberedMachineIDExt");
            }
            catch (System.Exception generalEx)
            {
                if (api_status != 0)
                    throw new RMSLicenseCoreException(api_status, generalEx.ToString() + ":" + "VLSgetNumberedMachineIDExt");
                else
                    throw new RMSLicenseCoreException(501, generalEx.ToString() + ":" + "VLSgetNumberedMachineIDExt");
            }
        }

        /// <summary>
        /// Sets a custom callback function to be executed by the SDK
        /// </summary>
        /// <param name="del">COMPULSARY : A function pointer provided by the customer</param>
        /// <returns>unsigned int (SL_SUCCESS if successful, an appropriate error code if unsuccessful)</returns>
        public uint VLSsetCustomExFunc(LSAPI.VLSsetCustomExFuncDelegate del)
        {
            uint api_status = 0;
            try
            {
                // The delegate goes to native code, so the caller must keep it referenced for as
                // long as the SDK may invoke it, or the garbage collector can reclaim it.
                api_status = LSAPI.VLSsetCustomExFunc(del);
                if (api_status == 0)
                    return api_status;
                else
                    throw new RMSLicenseCoreException(api_status, GetErrorMsgString(api_status));
            }
            catch (RMSLicenseCoreException ex)
            {
                // Appends the operation name to the message while keeping the native error code.
                throw new RMSLicenseCoreException(ex.getErrorCode(), ex.getErrorMessage() + ":" + "VLSsetCustomExFunc");
            }
            catch (System.Exception generalEx)
            {
                // A nonzero status keeps the native code, while a failure before the call returned
                // is reported as 501.
                if (api_status != 0)
                    throw new RMSLicenseCoreException(api_status, generalEx.ToString() + ":" + "VLSsetCustomExFunc");
                else
                    throw new RMSLicenseCoreException(501, generalEx.ToString() + ":" + "VLSsetCustomExFunc");
            }
        }

        /// <summary>
        /// This API sets custom user data in the lservhost.
        /// </summary>
        /// <param name="customData">COMPULSARY :  customized 128-byte cookie entered by the customer</param>
        /// <returns>unsigned int (SL_SUCCESS if successful, an appropriate error code if unsuccessful)</returns>
        public uint VLSsetCustomData(ref VLScustomData customData)
        {
            uint api_status = 0;
            try
            {
                // The struct is passed by reference, so any change the native call makes to it is
                // visible to the caller.
                api_status = LSAPI.VLSsetCustomData(ref customData);
                if (api_status == 0)
                    return api_status;
                else
                    throw new RMSLicenseCoreException(api_status, GetErrorMsgString(api_status));
            }
            catch (RMSLicenseCoreException ex)
            {
                // Appends the operation name to the message while keeping the native error code.
                throw new RMSLicenseCoreException(ex.getErrorCode(), ex.getErrorMessage() + ":" + "VLSsetCustomData");
            }
            catch (System.Exception generalEx)
            {
                // A nonzero status keeps the native code, while a failure before the call returned
                // is reported as 501.
                if (api_status != 0)
                    throw new RMSLicenseCoreException(api_status, generalEx.ToString() + ":" + "VLSsetCustomData");
                else
                    throw new RMSLicenseCoreException(501, generalEx.ToString() + ":" + "VLSsetCustomData");
            }
        }

        /// <summary>
        /// Creates a backup of the usage log file currently in use and starts a new usage log file for recording usages.
        /// </summary>
        /// <param name="hostname">COMPULSARY : name of the license server host</param>
        /// <param name="backUpCreationStatus">Out parameter provides the information regrarding the status of the backup created</param>
        /// <returns>unsigned int (SL_SUCCESS if successful, an appropriate error code if unsuccessful)</returns>
        public uint VLScreateUsageLogBackupFile(string hostname, ref int backUpCreationStatus)
        {
            uint api_status = 0;
            try
            {
                // backUpCreationStatus is written even though the method returns 0 on success, so
                // the caller should read it for the outcome of the backup.
                api_status = LSAPI.VLScreateUsageLogBackupFile(hostname, ref backUpCreationStatus);
                if (api_status == 0)
                    return api_status;
                else
                    throw new RMSLicenseCoreException(api_status, GetErrorMsgString(api_status));
            }
            catch (RMSLicenseCoreException ex)
            {
                // Appends the operation name to the message while keeping the native error code.
                throw new RMSLicenseCoreException(ex.getErrorCode(), ex.getErrorMessage() + ":" + "VLScreateUsageLogBackupFile");
            }
            catch (System.Exception generalEx)
            {
                // A nonzero status keeps the native code, while a failure before the call returned
                // is reported as 501.
                if (api_status != 0)
                    throw new RMSLicenseCoreException(api_status, generalEx.ToString() + ":" + "VLScreateUsageLogBackupFile");
                else
                    throw new RMSLicenseCoreException(501, generalEx.ToString() + ":" + "VLScreateUsageLogBackupFile");
            }
        }

        /// <summary>
        ///  Set the API request to disallow license files signed using older keys
        /// </summary>
        /// <param name="uiMinimumSigningKeyIndex">COMPULSARY :If you provide a valid positive number the API will restrict the older version keys and allows the keys of the input number as it specify. Pass 0 here to disable this option or to use the Default license keys shipped with the product.</param>
        /// <returns>unsigned int (SL_SUCCESS if successful, an appropriate error code if unsuccessful)</returns>
        public uint VLSsetMinimumSigningKeyIndex(uint uiMinimumSigningKeyIndex)
        {
            uint api_status = 0;
            try
            {
                // Passing 0 turns the restriction off.
                api_status = LSAPI.VLSsetMinimumSigningKeyIndex(uiMinimumSigningKeyIndex);
                if (api_status == 0)
                    return api_status;
                else
                    throw new RMSLicenseCoreException(api_status, GetErrorMsgString(api_status));
            }
            catch (RMSLicenseCoreException ex)
            {
                // Appends the operation name to the message while keeping the native error code.
                throw new RMSLicenseCoreException(ex.getErrorCode(), ex.getErrorMessage() + ":" + "VLSsetMinimumSigningKeyIndex");
            }
            catch (System.Exception generalEx)
            {
                // A nonzero status keeps the native code, while a failure before the call returned
                // is reported as 501.
                if (api_status != 0)
                    throw new RMSLicenseCoreException(api_status, generalEx.ToString() + ":" + "VLSsetMinimumSigningKeyIndex");
                else
                    throw new RMSLicenseCoreException(501, generalEx.ToString() + ":" + "VLSsetMinimumSigningKeyIndex");
            }
        }
        #endregion
    }
}
