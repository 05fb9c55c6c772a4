/*
 * Applies configuration and deployment manifests to a device over HTTP and reports what happened
 * as an XML messages string. ApplyDeployManifest reads an INI-style manifest and works through its
 * "update", "install" and "config" sections in that order, numbering every entry as one subtask in
 * a shared header collection. Firmware and install uploads go through CommManager after
 * temporarily pointing the global DxuHelper connection at the target IP. Config entries are
 * unpacked from their zip and sent through ApplyConfig, which picks the endpoint from the device's
 * schema version.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using UI_Engine;
using DXU_SDK;
using System.IO;
using System.Security;

namespace Dxu.Utility
{
    public static class HttpUtil
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(HttpUtil));
        /// <summary>
        /// Posts the XML to "uploadSettings" for schema V1 or "setSettings" for V2. If the XML or
        /// IP is blank, or the schema is neither V1 nor V2, it logs, sets strResponse to null and
        /// returns default(HttpStatusCode), which is 0, so callers must treat 0 as "not sent".
        /// </summary>
        public static HttpStatusCode ApplyConfig(string deviceIp, NameValueCollection headers, UI_Engine.schema deviceSchemaVersion, string xmlConfig, out string strResponse)
        {
            if (!string.IsNullOrWhiteSpace(xmlConfig) && !string.IsNullOrWhiteSpace(deviceIp))
            {
                switch (deviceSchemaVersion)
                {
                    case UI_Engine.schema.V1:
                        {
                            return Dxu.HttpUtil.PostXml(Dxu.HttpUtil.EndpointUrl(deviceIp, "uploadSettings"), headers, DxuHelper.EnableProxy, xmlConfig, out strResponse);
                        }
                    case UI_Engine.schema.V2:
                        {
                            return Dxu.HttpUtil.PostXml(Dxu.HttpUtil.EndpointUrl(deviceIp, "setSettings"), headers, DxuHelper.EnableProxy, xmlConfig, out strResponse);
                        }
                }
            }
            log.Error("Unknown schema version " + deviceSchemaVersion);
            strResponse = null;
            return default(HttpStatusCode);
        }
        public static string ApplyDeployManifest(string deviceIp, OSType os, UI_Engine.schema deviceSchemaVersion, string firmwareVersionString, string manFile)
        {
            // Messages are appended as attribute-only elements; every value from a path or a
            // response goes through SecurityElement.Escape so quotes and angle brackets cannot
            // break the XML. With a blank manifest name or IP, only the empty messages element is
            // returned.
            string result = "<configuration><messages>";
            if (!string.IsNullOrWhiteSpace(manFile) && !string.IsNullOrWhiteSpace(deviceIp)) {
                string dplFilePath;
                dplFilePath = Dxu.StringUtil.FindDeployFile(manFile);
                if (string.IsNullOrWhiteSpace(dplFilePath)) {
                    result += "<error value=\"Deploy Manifest file not found: " + SecurityElement.Escape(manFile) + "\"/>";
                    log.Error("Deploy manifest file not found: " + manFile);
                }
                var  settings = Dxu.StringUtil.IniSettings(dplFilePath);
                var headers = new NameValueCollection();
                int subtask = 1;
                int subtaskCount = 0;
                
                // The total counts entries of every section, null sections skipped, so that each
                // entry gets its own task number.
                foreach (List<string> section in settings.Values) {
                    if (section != null) {
                        subtaskCount += section.Count;
                    }
                }
                // No entries means nothing to deploy, so the method returns right after the error
                // message.
                if (subtaskCount == 0) {
                    result += "<error value=\"no deployment available in file: " + SecurityElement.Escape(dplFilePath) + "\"/>";
                    log.Error("no deployment available in file: " + dplFilePath);
                    return result; 
                }
                // Task numbers run across all sections in processing order. For example, with 1
                // update, 2 install and 1 config entry the count is 4 and the tasks are 1, then 2
                // and 3, then 4. Entries of any other section still add to the count but are never
                // sent.
                Dxu.HttpUtil.SetTaskCount(headers, subtaskCount);

                if (settings.Keys.Contains("update"))
                {
                    if (settings.Keys.Contains("config"))
                    {
                        result += "<warning value=\"Deploying both firmware and configuration is currently limited and may not work\"/>";
                        log.Error("Deploying both firmware and configuration is currently limited and may not work.");
                    }
                    foreach (string val in settings["update"])
                    {
                        dplFilePath = Dxu.StringUtil.FindDeployFile(val);
                        result += "<info value=\"Deploying update file" + SecurityElement.Escape(val) + "\"/>";
                        log.Info("Deploying update file " + dplFilePath);
                        if (string.IsNullOrWhiteSpace(dplFilePath))
                        {
                            log.Error("Deployment update file not found: " + val);
                        }
                        else
                        {
                            // DxuHelper.DeviceURL and Type are shared connection settings read by
                            // the SDK, so they are switched to this IP over Wifi just for this
                            // call and put back afterwards, leaving other users with their
                            // original connection.
                            string origURL = DxuHelper.DeviceURL;
                            ConnectionTypes origType = DxuHelper.Type;
                            DxuHelper.DeviceURL = deviceIp;
                            DxuHelper.Type = ConnectionTypes.Wifi;
                            DXU_SDK.FileUploadParams fileParams = new DXU_SDK.FileUploadParams() { Silent = true };
                            fileParams.SizeOfFile = new FileInfo(dplFilePath).Length;
                            // Each upload carries the SHA-1 of its own file and its task number in
                            // the shared headers.
                            Dxu.HttpUtil.SetSha1(headers, Dxu.StringUtil.FileSha1(dplFilePath));
                            Dxu.HttpUtil.SetTask(headers, subtask);
                            
                            HttpStatusCode updateResult;
                            // Devices whose model name contains "axist", in any letter case, take
                            // a separate firmware update path; a null DevInfo or Model uses the
                            // standard one.
                            if (DxuHelper.DevInfo != null && DxuHelper.DevInfo.Model!=null && DxuHelper.DevInfo.Model.ToLower().Contains ("axist"))  
                            {
                                updateResult = DXU_SDK.CommManager.SendFirmwareUpdateAxist(fileParams, headers, dplFilePath, 0, null, null, os, firmwareVersionString);
                            }
                            else
                            {
                                updateResult = DXU_SDK.CommManager.SendFirmwareUpdate(fileParams, headers, dplFilePath, 0, null, null, os, firmwareVersionString);
                            }
                            result += "<info value=\"Firmware update result code: " + updateResult.ToString() + "\"/>";
                            log.Info("Firmware update result code: " + updateResult.ToString());
                            DxuHelper.DeviceURL = origURL;
                            DxuHelper.Type = origType;
                        }
                        // The counter advances even when the file is missing, so later entries
                        // keep the numbers reserved for them by the total count.
                        subtask++;
                    }
                    // The SHA-1 header is cleared after the section so it is not sent with the
                    // following requests.
                    Dxu.HttpUtil.SetSha1(headers, null);
                }

                if (settings.Keys.Contains("install")) 
                {
                    foreach (string val in settings["install"])
                    {
                        dplFilePath = Dxu.StringUtil.FindDeployFile(val);
                        result += "<info value=\"Deploying install file: " + SecurityElement.Escape(dplFilePath) + "\"/>";
                        log.Info("Deploying install file " + dplFilePath);
                        if (string.IsNullOrWhiteSpace(dplFilePath))
                        {
                            result += "<error value=\"Deployment install file not found: " + SecurityElement.Escape(val) + "\"/>";
                            log.Error("Deployment install file not found: " + val);
                        }
                        else
                        {
                            string origURL = DxuHelper.DeviceURL;
                            ConnectionTypes origType = DxuHelper.Type;
                            DxuHelper.DeviceURL = deviceIp;
                            DxuHelper.Type = ConnectionTypes.Wifi;
                            DXU_SDK.FileUploadParams fileParams = new DXU_SDK.FileUploadParams();
                            fileParams.SizeOfFile= new FileInfo(dplFilePath).Length;
                            Dxu.HttpUtil.SetSha1(headers, Dxu.StringUtil.FileSha1(dplFilePath));
                            Dxu.HttpUtil.SetTask(headers, subtask);
                            HttpStatusCode installResult = CommManager.SendInstall(fileParams, headers, dplFilePath, 0, null, null, os, firmwareVersionString);
                            result += "<info value=\"Install result code: " + installResult.ToString() + "\"/>";
                            log.Info("Install result code: " + installResult.ToString());
                            DxuHelper.DeviceURL = origURL;
                            DxuHelper.Type = origType;
                        }
                        subtask++;
                    }
                    Dxu.HttpUtil.SetSha1(headers, null);
                }

                if (settings.Keys.Contains("config"))
                {
                    foreach (string val in settings["config"])
                    {
                        dplFilePath = Dxu.StringUtil.FindDeployFile(val);
                        if (string.IsNullOrWhiteSpace(dplFilePath))
                        {
                            result += "<error value=\"Deployment config file not found: " + SecurityElement.Escape(val) + "\"/>";
                            log.Error("Deployment config file not found: " + val);
                        }
                        else
                        {
                            // The config file is read as a zip through the cached password, so
                            // this can prompt the user or return null on a wrong password.
                            string configToApply = Dxu.Utility.StringUtil.LoadAndTrimXml(dplFilePath);
                            Dxu.HttpUtil.SetTask(headers, subtask);
                            string configResponse;
                            var status = ApplyConfig(deviceIp, headers, deviceSchemaVersion, configToApply, out configResponse);
                            // The device response is reduced to its error text by
                            // UIEngine.GetErrorString before being escaped into the message.
                            result += string.Format("<info value=\"Apply Config to {0}, result {1}:\n{2} \"/>", deviceIp, status, SecurityElement.Escape(UIEngine.GetErrorString(configResponse)));
                            log.Info(string.Format("Apply Config to {0}, result {1}:\n{2}", deviceIp, status, configResponse));
                        }
                        subtask++;
                    }
                }
            }
            result += "</messages></configuration>";
            return result;
        }
    }
}
