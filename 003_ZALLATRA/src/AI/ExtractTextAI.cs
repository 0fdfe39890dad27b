/*
 * Checks a file chosen by the user before an AI text-extraction task is configured or run, and on
 * configuration uploads that file. Config reads the first path entry and its password from the
 * configuration data and validates the file through CheckIsValidFile. It then serializes a CONFIG
 * response and sends it, together with the file stream, through zallatraAutomation. Run repeats
 * the same check on the run-time path that the base ValidateRunServerContract stored in userData.
 * Config reports most failures through rpaCommand.CompleteCommand with an error code; a missing
 * file is the exception and propagates to the caller.
 */
using System;
using System.IO;
using System.Reflection;

namespace ZALLATRA.AI
{
    internal class ExtractTextAI : Tasks.AIProcessing
    {
        private static string className = nameof(ExtractTextAI);
        public SystemDialog systemDialog;
        /// <summary>
        /// This override only adds entry logging. The null checks on the configuration data are
        /// done by the base method.
        /// </summary>
        public override void ValidateConfigServerContract()
        {
            string funcName = className + "." + MethodBase.GetCurrentMethod().Name;
            
            logger.Entry(funcName);

            base.ValidateConfigServerContract();
        }

        /// <summary>
        /// Config handler call.
        /// </summary>
        public override bool Config(ref object confOut, object confIn = null)
        {
            string funcName = className + "." + MethodBase.GetCurrentMethod().Name;
            
            logger.Entry(funcName);

            // path[0] can be read directly because the base validation throws when it is null, and
            // ValidateConfigServerContract has to run before Config.
            var userData = confData.adtnl_info.task_config.idp_user_data;
            string file_path = userData.path[0].value;
            string pdfpassword = userData.path[0].password;

            try
            {
                CheckIsValidFile(file_path, pdfpassword);
            }

            catch (FileNotFoundException)
            {
                // A missing file is rethrown without completing the command, so the caller
                // receives the exception rather than an error code.
                throw;
            }

            catch (IncorrectPDFPasswordException ex)
            {
                logger.Exception(funcName, ex);
                // Each handled failure completes the command with its own error code and message,
                // then returns false before anything is sent.
                rpaCommand.CompleteCommand(ErrorCode.passwordRqdOrIncorrect,
                        ErrorConstants.GetErrorMsg(ErrorCode.passwordRqdOrIncorrect));

                return false;
            }

            catch (FileSizeLimitReachedException ex)
            {
                logger.Exception(funcName, ex);
                rpaCommand.CompleteCommand(ErrorCode.maxFileSizeExceeded,
                        ErrorConstants.GetErrorMsg(ErrorCode.maxFileSizeExceeded));

                return false;
            }

            catch (Exception ex)
            {
                logger.Exception(funcName, ex);
                rpaCommand.CompleteCommand(ErrorCode.unknownError,
                        ErrorConstants.GetErrorMsg(ErrorCode.unknownError));

                return false;
            }
            // The validated user data is returned as the task configuration. adtnl_info is cleared
            // so that, with NullValueHandling.Ignore, it is left out of the serialized response.
            confData.ret_obj.ret_value = new RPAConfig(){ idp_user_data = userData };
            confData.adtnl_info = null;

            ConfigResponse response = new ConfigResponse
            {
                opr = ZAActionOpr.CONFIG.ToString(),
                data = confData
            };
            // content carries the JSON response with null and default values omitted, and action
            // names the extract_ai operation.
            var paramArr = new System.Collections.Generic.Dictionary<string, string>
            {
                { "content", RPAUtils.Serialize(response, Newtonsoft.Json.NullValueHandling.Ignore, Newtonsoft.Json.DefaultValueHandling.Ignore) },
                { "action", IDPAction.extract_ai.ToString() }
            };

            // The file travels as a single stream entry, with rpaFile used as both its parameter
            // name and its file name.
            var lstStream = new System.Collections.Generic.List<StreamData>
            {
                new StreamData() { filePath = file_path, param = "rpaFile", fileName = "rpaFile" }
            };

            #region setting pdf password for decryption
            // Decryption is requested only when the path ends in .pdf (compared ignoring case) and
            // a password was given; any other file is sent as it is.
            if (file_path.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) && pdfpassword.IsNonNullNonEmpty())
            {
                lstStream[0].getDecryptedStrm = true;
                lstStream[0].password = pdfpassword;
            }
            #endregion

            zallatraAutomation.SendHttpConfigData(paramArr, lstStream);
            // Success is reported only after SendHttpConfigData returns. An exception thrown by
            // that call skips this completion.
            rpaCommand.CompleteCommand(ErrorCode.none, null);
            return true;
        }

        /// <summary>
        /// Run handler call.
        /// </summary>
        public override void Run()
        {
            string funcName = className + "." + MethodBase.GetCurrentMethod().Name;
            
            logger.Entry(funcName);

            try
            {
                // The stored exec path and password both pass through rpaCommand.ReplaceText
                // before the check, so the file tested is the one named after that substitution.
                string file_path = rpaCommand.ReplaceText(userData.exec_path[0].value, 1);
                string pdfpassword = rpaCommand.ReplaceText(userData.exec_path[0].password, 1);
                CheckIsValidFile(file_path, pdfpassword);
            }

            catch (Exception ex)
            {
                logger.Exception(funcName, ex);
                // Run performs only the validity check. Any failure, including a missing file, is
                // logged and then rethrown.
                throw;
            }
        }

        /// <summary>
        /// The checks run in a fixed order: existence, then PDF protection, then size. A missing
        /// file is therefore never opened, and a file that fails several checks reports only the
        /// first.
        /// </summary>
        private void CheckIsValidFile(string filePath, string password)
        {
            string funcName = className + "." + MethodBase.GetCurrentMethod().Name;
            
            logger.Entry(funcName);

            if (!File.Exists(filePath))
            {
                logger.Error(funcName, filePath + " is not found", false);
                throw new FileNotFoundException();
            }

            if (filePath.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) && RPAUtils.IsPdfPasswordProtected(filePath, password))
            {
                throw new IncorrectPDFPasswordException("Password required or password provided is incorrect");
            }

            // 52428800 bytes is 50 × 1024 × 1024, the 50 MB named in the message. A true result
            // from CheckFileSizeLimit is treated as being over the limit.
            if (RPAUtils.CheckFileSizeLimit(filePath, 52428800L))
            {
                throw new FileSizeLimitReachedException("File size is greater than 50 MB");
            }
        }
    }
}
