/*
 * Reads text out of PDF files with PdfPig, both while a task is being set up and when it runs.
 * Config builds a request for the client UI and registers a handler keyed by a tick-count delegate
 * id before sending that request. The handler answers key-text lookups and file-dialog requests.
 * On confirm, it turns the returned fixed fields or key/value regions into task settings, uploads
 * their images and completes the command. Run opens the execution file and, by read mode, returns
 * all page text, the text inside fixed rectangles, or the text found at an offset from a located
 * key. GetFormattedTextAndWords is the shared layout routine that every path uses to turn word
 * boxes into spaced, line-broken text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UglyToad.PdfPig;
using System.Linq;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Geometry;
using UglyToad.PdfPig.Core;
using UglyToad.PdfPig.Exceptions;
using System.Windows.Forms;

namespace ZALLATRA.PDFProcessing
{
    internal class ExtractText : PDFProcessing
    {
        private static string className = "ExtractText";
        /// <summary>
        /// Result of the last Run, exposed through outputUserData; it stays null until Run finishes
        /// one of its read modes.
        /// </summary>
        private ExtractTextOutputUserData outputData;
        /// <summary>
        /// Request sent to the client by Config. Its delegateId is later used by the handler and by
        /// AbortConfigOperation to unregister, so AbortConfigOperation relies on Config having set
        /// it first.
        /// </summary>
        private SocketIDPUserData idpConfigData;
        /// <summary>
        /// No code in this class assigns deltaWidth or deltaHeight, so every AdjustDelta call here
        /// receives 0, 0.
        /// </summary>
        private int deltaWidth;
        private int deltaHeight;
        public override IOutputUserData outputUserData
        {
            get
            {
                return outputData;
            }
        }

        public override bool ConfigureNeedsZALLATRAClient { get { return true; } }

        public override void ValidateConfigServerContract()
        {
            string methodName = $"{className}.ValidateConfigServerContract";
            logger.Entry(methodName);
            base.ValidateConfigServerContract();
        }

        /// <summary>
        /// Returns true as soon as the request is sent; the command is completed later through
        /// rpaCommand.CompleteCommand, from the handler or from AbortConfigOperation. confOut and
        /// confIn are not used.
        /// </summary>
        public override bool Config(ref object confOut, object confIn = null)
        {
            string methodName = $"{className}.Config";
            logger.Entry(methodName);
            // Screenshots go to the per-user application data folder, and the tick-count id pairs
            // client replies with this session's handler.
            idpConfigData = new SocketIDPUserData {
                screenshotSaveFolderPath = Application.UserAppDataPath,
                documentType = SocketDocumentType.pdf,
                delegateId = NativeUtils.GetTickCount(),
                maxLimit = 50
            };
            
            List<SocketIDPFilesUserData> files = new List<SocketIDPFilesUserData>();
            // Only recent paths whose file still exists are offered; missing files are dropped
            // without an error.
            if (confData.rec_paths != null)
            {
                foreach (var recent in confData.rec_paths)
                {
                    if (File.Exists(recent.value)) {
                        files.Add(SocketIDPFilesUserData.Create(recent.value, recent.password));
                    }
                }   
            }

            int fieldIndex = 0;
            // The "field_indicate" sub type edits one existing field. Its file must exist, or
            // FileNotFoundException is thrown before anything is registered or sent, and that file
            // is appended after the recent files.
            if (confData.sub_type == "field_indicate")
            {
                idpConfigData.isMultiple = confData.is_multiple;

                var fields = confData.adtnl_info.task_config.pdf_user_data;
                if (!File.Exists(fields.path[0].value))
                {
                    logger.Error(methodName, $"{fields.path[0].value} is not found", false);
                    throw new FileNotFoundException();
                }
                // Any read mode other than FixedPosition, AllText included, is sent to the client
                // as keyValue.
                idpConfigData.readMode = fields.get_text.r_mode == ExtractTextReadMode.FixedPosition
                    ? SocketIDPReadMode.fixedPosition
                    : SocketIDPReadMode.keyValue;

                var path = fields.path[0];
                files.Add(new SocketIDPFilesUserData{
                    path = path.value,
                    password = path.password
                });

                // The edited field's index comes from the "index" entry of the first arr_info item
                // and defaults to 0. Convert.ToInt32 accepts boxed numbers or numeric strings and
                // throws on anything else.
                var fieldData = confData.ret_obj.arr_info;
                if (fieldData != null && fieldData.Length > 0)
                {
                    object index = null;
                    if (fieldData[0].TryGetValue("index", out index))
                    {
                        fieldIndex = Convert.ToInt32(index);
                    }
                }

                switch (fields.get_text.r_mode)
                {
                    case ExtractTextReadMode.FixedPosition:
                        // If the index is in range, the stored field is copied for the client.
                        // Otherwise an empty model is sent and maxLimit drops by the index: index
                        // 3 with only 2 fields gives 50 - 3 = 47, while index 0 with no fields
                        // keeps 50.
                        if (fields.get_text.fields != null && fieldIndex <= (fields.get_text.fields.Length - 1))
                        {
                            var field = fields.get_text.fields[fieldIndex];
                            idpConfigData.individualIndicateField = new SocketFieldModel() {
                                name = field.name,
                                valueRect = field.v_rect,
                                pageNo = field.page_no,
                            };
                        }
                        else
                        {
                            idpConfigData.individualIndicateField = new SocketFieldModel();
                            idpConfigData.maxLimit = fieldIndex > 0 ? idpConfigData.maxLimit - fieldIndex : idpConfigData.maxLimit;    
                        }
                        break;
                    case ExtractTextReadMode.KeyValue:
                        // Same range check as the fixed-position branch, applied to the key/value
                        // list, with the same maxLimit reduction when the index is past its end.
                        if (fields.get_text.k_value != null && fieldIndex <= (fields.get_text.k_value.Length - 1))
                        {
                            var field = fields.get_text.k_value[fieldIndex];
                            idpConfigData.individualIndicatekeyVal = new SocketKeyValueModel() {
                                name = field.name,
                                keyRect = field.k_rect,
                                valueRect = field.v_rect,
                                pageNo = field.page_no
                            };
                        }
                        else
                        {
                            idpConfigData.individualIndicatekeyVal = new SocketKeyValueModel();
                            idpConfigData.maxLimit = fieldIndex > 0 ? idpConfigData.maxLimit - fieldIndex : idpConfigData.maxLimit;
                        }
                        break;
                }
            }

            idpConfigData.files = files;

            ZALLATRAClientController clientController = ZALLATRAClientController.Default;
            // Runs for every message the client sends with this delegate id. Only GetFieldName,
            // PDFConfigOutPut and OpenFileDialog are handled; other sub types fall through with no
            // reply.
            clientController.AddClientDataDelegate(idpConfigData.delegateId, (SocketDataType dataType, SocketData socketData) =>
            {
                switch(socketData.subType)
                {
                    case SocketDataSubType.GetFieldName:
                        {
                            if (socketData is SocketGetKeyText getKeyText)
                            {
                                ParsingOptions parsingOptions = null;
                                if (getKeyText.password != null)
                                {
                                    parsingOptions = new ParsingOptions();
                                    parsingOptions.Password = getKeyText.password;
                                }
                                using (PdfDocument document = PdfDocument.Open(getKeyText.filePath, parsingOptions))
                                {
                                    // The client's page numbers are zero-based and PdfPig's are
                                    // one-based, hence the + 1.
                                    var page = document.GetPage(getKeyText.pageNo + 1);
                                    // AdjustDelta changes the received rectangle in place before
                                    // it is converted to PDF coordinates.
                                    getKeyText.keyRect.AdjustDelta(deltaWidth, deltaHeight);
                                    PdfRectangle keyRect = PDFRectangleFrom(getKeyText.keyRect);
                                    // The layout text can start with indent spaces, so it is
                                    // trimmed at the start before being sent back as the key text.
                                    var (formattedText, _) = GetFormattedTextAndWords(page.GetWords(), keyRect);
                                    var keyText = formattedText.TrimStart();
                                    getKeyText.keyText = keyText;
                                    clientController.SendDataToClient(SocketDataType.PDFConfiguration, getKeyText, SocketDataSubType.GetFieldName);
                                }
                            }
                            break;
                        }
                    case SocketDataSubType.PDFConfigOutPut:
                        {
                            // Direct cast: a message of this sub type that is not
                            // SocketIDPConfigConfirmData throws InvalidCastException out of the
                            // handler, outside the try below.
                            var confirmData = (SocketIDPConfigConfirmData)socketData;
                            switch(confirmData.result)
                            {
                                case IDPConfigResult.confirmed:
                                    {
                                        try
                                        {
                                            ExtractTextUserData extr_user_data = null;
                                            var image_map = new Dictionary<string, string>();

                                            List<UploadFileInfo> uploadFileInfos = new List<UploadFileInfo>();
                                            switch (confirmData.readMode)
                                            {
                                                case SocketIDPReadMode.fixedPosition:
                                                    {
                                                        List<ExtractTextUserDataField> fields = new List<ExtractTextUserDataField>();

                                                        // Numbering starts at 1, so images are named by
                                                        // FileUniqueNameForIndex(1), (2), … and uploaded as
                                                        // "file1", "file2", …. image_map uses the same names
                                                        // as keys, which is how each stored field points to
                                                        // its uploaded image.
                                                        int i = 1;
                                                        foreach (var item in confirmData.fields)
                                                        {
                                                            var uniqueName = RPAUtils.FileUniqueNameForIndex(i);
                                                            fields.Add(new ExtractTextUserDataField
                                                            {
                                                                image = uniqueName,
                                                                name = item.name,
                                                                page_no = item.pageNo + 1,
                                                                v_rect = item.valueRect
                                                            });
                                                            uploadFileInfos.Add(new UploadFileInfo { path = item.valueImgPath, fieldName = $"file{i}", name = uniqueName});
                                                            image_map.Add(uniqueName, RPAUtils.Base64StringFromImage(item.valueImgPath));
                                                            i++;
                                                        }

                                                        extr_user_data = new ExtractTextUserData
                                                        {
                                                            fields = fields.ToArray(),
                                                            r_mode = ExtractTextReadMode.FixedPosition
                                                        };
                                                        break;
                                                    }
                                                case SocketIDPReadMode.keyValue:
                                                    {
                                                        List<ExtractTextUserDataKeyValue> keys = new List<ExtractTextUserDataKeyValue>();

                                                        int i = 1;

                                                        ParsingOptions parsingOptions = null;
                                                        if (confirmData.password != null)
                                                        {
                                                            parsingOptions = new ParsingOptions();
                                                            parsingOptions.Password = confirmData.password;
                                                        }
                                                        // The confirmed file is opened once and shared by
                                                        // all key entries that have to be measured from the
                                                        // page.
                                                        using (PdfDocument document = PdfDocument.Open(confirmData.path, parsingOptions))
                                                        {
                                                            foreach (var item in confirmData.keyValues)
                                                            {
                                                                var uniqueName = RPAUtils.FileUniqueNameForIndex(i);
                                                                ExtractTextUserDataKeyValue newKey = new ExtractTextUserDataKeyValue {
                                                                    image = uniqueName,
                                                                    name = item.name,
                                                                    page_no = item.pageNo + 1,
                                                                    k_rect = item.keyRect,
                                                                    v_rect = item.valueRect
                                                                };

                                                                // When one existing key is being edited and the
                                                                // client marks it useTextFromServer, the stored key
                                                                // text, bounding rect, occurrence and anchor are
                                                                // copied from the original entry at fieldIndex. This
                                                                // needs adtnl_info, which is only cleared after this
                                                                // loop. Otherwise the key is measured again from the
                                                                // page words.
                                                                if (idpConfigData.individualIndicatekeyVal != null && item.useTextFromServer)
                                                                {
                                                                    var oldField = confData.adtnl_info.task_config.pdf_user_data.get_text.k_value[fieldIndex];
                                                                    newKey.text = oldField.text;
                                                                    newKey.b_rect = oldField.b_rect;
                                                                    newKey.key_ocur = oldField.key_ocur;
                                                                    newKey.anchor = oldField.anchor;
                                                                    newKey.anchor_ocur = oldField.anchor_ocur;
                                                                }
                                                                else {
                                                                    var page = document.GetPage(item.pageNo + 1);

                                                                    // Measures the key inside its drawn rectangle: the
                                                                    // trimmed text, the bounding rect of its words and
                                                                    // which occurrence of that text on the page it is.
                                                                    var (keyText, rectWithDelX, keyOccurrence) = GetKeyBoundingRectAndOccurrenceForModel(item, page.GetWords());
                                                                    newKey.text = keyText;
                                                                    newKey.b_rect = rectWithDelX;
                                                                    newKey.key_ocur = keyOccurrence;
                                                                }

                                                                keys.Add(newKey);
                                                                uploadFileInfos.Add(new UploadFileInfo { path = item.keyImgPath, fieldName = $"file{i}", name = uniqueName });
                                                                image_map.Add(uniqueName, RPAUtils.Base64StringFromImage(item.keyImgPath));
                                                                i++;
                                                            }
                                                        }
                                                        extr_user_data = new ExtractTextUserData
                                                        {
                                                            k_value = keys.ToArray(),
                                                            r_mode = ExtractTextReadMode.KeyValue
                                                        };
                                                        break;
                                                    }
                                            }

                                            // The confirmed file becomes the single path.
                                            // Depending on the mode below, it may also become
                                            // exec_path, the path Run reads.
                                            var paths = new[] { new BrowsePath { type = BrowseType.File, value = confirmData.path, password = confirmData.password } };
                                            var userData = new PDFUserData { path = paths, get_text = extr_user_data };

                                            // In indicate mode the new settings go back through
                                            // ret_obj, and exec_path is only filled in when the
                                            // existing task has none, so a set execution path is
                                            // kept.
                                            if (confData.sub_type == "field_indicate") // configuration through indicate
                                            {
                                                confData.ret_obj.ret_value = new RPAConfig
                                                {
                                                    pdf_user_data = userData
                                                };

                                                // If no exec_path is present yet, the indicated path becomes the exec_path
                                                if (confData.adtnl_info.task_config.pdf_user_data.exec_path == null)
                                                {
                                                    userData.exec_path = paths;
                                                    confData.pdf_user_data = userData;
                                                }
                                            }
                                            else // configuration through dialog
                                            {
                                                userData.exec_path = paths;

                                                confData.pdf_user_data = userData;

                                                // Dialog mode replaces the task's settings outright
                                                // and clears the recent-path list.
                                                confData.rec_paths = null;   
                                            }

                                            // Cleared only after the loop above, which may read
                                            // the original key entry from adtnl_info.
                                            confData.adtnl_info = null;

                                            confData.img_cnt_obj = image_map;

                                            zallatraAutomation.SendBulkConfigData(confData, uploadFileInfos);
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failure here ends the configuration as a cancel does:
                                            // the delegate is removed and the command completes
                                            // with the error.
                                            logger.Exception(methodName, ex);
                                            clientController.RemoveClientDataDelegate(idpConfigData.delegateId);
                                            rpaCommand.CompleteCommand(ZALLATRACommand.ErrorCodeFor(ex), ex.Message);
                                            break;
                                        }

                                        // On success the handler is unregistered before the
                                        // command completes. A confirm that is also flagged
                                        // timedOut still sends its data but completes as
                                        // operationTimeout.
                                        clientController.RemoveClientDataDelegate(idpConfigData.delegateId);

                                        if (confirmData.timedOut)
                                        {
                                            var code = ErrorCode.operationTimeout;
                                            rpaCommand.CompleteCommand(code, ErrorConstants.GetErrorMsg(code));
                                            break;
                                        }
                                        rpaCommand.CompleteCommand(ErrorCode.none);
                                        break;
                                    }

                                case IDPConfigResult.cancelled:
                                    {
                                        // A cancel completes with operationTimeout if the client
                                        // timed out, otherwise with userCancelledOperation.
                                        ErrorCode errorCode = confirmData.timedOut ? ErrorCode.operationTimeout : ErrorCode.userCancelledOperation;
                                        clientController.RemoveClientDataDelegate(idpConfigData.delegateId);
                                        rpaCommand.CompleteCommand(errorCode, ErrorConstants.GetErrorMsg(errorCode));
                                        break;
                                    }
                            }
                            break;
                        }
                    case SocketDataSubType.OpenFileDialog:
                        {
                            if (socketData is OpenFileSocketData openFileData)
                            {
                                // Shows a file dialog with the client's filter, owned by the
                                // client's window handle, and returns the chosen path on the same
                                // message.
                                openFileData.path = RPAUtils.OpenFileDialogAndGetPath(openFileData.filter, openFileData.windowHandle);
                                clientController.SendDataToClient(SocketDataType.PDFConfiguration, openFileData, SocketDataSubType.OpenFileDialog);
                            }
                            break;
                        }
                }
            });
            // The handler is registered before this send, so the client's replies find it in
            // place.
            clientController.SendDataToClient(SocketDataType.PDFConfiguration, idpConfigData);
            return true;
        }

        /// <summary>
        /// Hides the client window, unregisters the handler and completes the command as
        /// agentExited.
        /// </summary>
        public override void AbortConfigOperation()
        {
            string methodName = $"{className}.AbortConfigOperation";
            logger.Entry(methodName);
            ZALLATRAClientController controller = ZALLATRAClientController.Default;
            controller.SendDataToClient(SocketDataType.Hide, null);
            controller.RemoveClientDataDelegate(idpConfigData.delegateId);
            rpaCommand.CompleteCommand(ErrorCode.agentExited, ErrorConstants.GetErrorMsg(ErrorCode.agentExited));
        }

        /// <summary>
        /// Returns the key text inside the drawn key rect, the bounding rect of its words with the
        /// first word's offset, and its occurrence number. The occurrence is found by scanning the
        /// page in word order. At each word equal to the key's first token it re-reads a box of the
        /// same shape, and when that text equals the key it compares centroids. For a key "Total"
        /// printed three times where the second was drawn, the first match counts 1, then the scan
        /// stops at the second, giving 2.
        /// </summary>
        private Tuple<string, RectWithDelX, int> GetKeyBoundingRectAndOccurrenceForModel(SocketKeyValueModel keyModel, IEnumerable<Word> pageWords)
        {
            logger.Entry($"{className}.GetKeyBoundingRectAndOccurrenceForModel");
            PdfRectangle keyRect = PDFRectangleFrom(keyModel.keyRect);
            var (text, lastWords) = GetFormattedTextAndWords(pageWords, keyRect);
            var keyText = text.TrimStart();
            var boundingRect = BoundingRectForWords(lastWords);
            // First() needs at least one word inside the key rect; an empty selection throws
            // InvalidOperationException.
            var firstWordOfKey = lastWords.First();
            var boundingWithDelX = RectFromPDFRectangle(boundingRect, firstWordOfKey);

            int keyOccurrence = 1;
            var firstWordOfText = keyText.Split(new char[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries).First();
            foreach (var pageWord in pageWords)
            {
                if (pageWord.Text.Equals(firstWordOfText))
                {
                    var boundingAroundWord = GetBoundsAroundWord(pageWord, boundingWithDelX);
                    var formatTextWithWords = GetFormattedTextAndWords(pageWords, boundingAroundWord);

                    if (keyText.Equals(formatTextWithWords.Item1.TrimStart()))
                    {
                        // Centroids within 1 unit mark the drawn instance itself, which ends the
                        // count at the current value.
                        if (IsEqualWithDelta(boundingAroundWord.Centroid, boundingRect.Centroid, 1))
                        {
                            break;
                        }
                        keyOccurrence += 1;
                    }
                }
            }

            return Tuple.Create(keyText, boundingWithDelX, keyOccurrence);
        }

        public override void ValidateRunServerContract()
        {
            logger.Entry($"{className}.ValidateRunServerContract");
            base.ValidateRunServerContract();
            // Run needs both the extraction settings and the execution path, so either one missing
            // fails validation here.
            if (userData.get_text == null || userData.exec_path == null)
            {
                throw new InvalidServerContractException("Invalid 'get_text' param");
            }
        }
        
        /// <summary>
        /// Reads only the first exec_path entry; variables in the path and password are replaced
        /// first. GetPage on a missing page throws ArgumentOutOfRangeException, which is reported
        /// as PDFPageNotFoundException; an encrypted file opened without the right password is
        /// reported as IncorrectPDFPasswordException.
        /// </summary>
        public override void Run()
        {
            string methodName = $"{className}.Run";
            logger.Entry(methodName);
            var path = userData.exec_path[0];

            ParsingOptions parsingOptions = null;
            var filePath = rpaCommand.ReplaceText(path.value);

            if (!File.Exists(filePath))
            {
                logger.Error(methodName, $"{filePath} is not found", false);
                throw new FileNotFoundException();
            }

            if (path.password != null)
            {
                parsingOptions = new ParsingOptions();
                parsingOptions.Password = rpaCommand.ReplaceText(path.password);
            }
            try
            {
                using (PdfDocument document = PdfDocument.Open(filePath, parsingOptions))
                {   
                    var extr_user_data = userData.get_text;

                    switch (extr_user_data.r_mode)
                    {
                        case ExtractTextReadMode.AllText:
                            // A null page list means every page, in document order.
                            var pageNumbers = extr_user_data.pageNumbers(rpaCommand.ReplaceText(extr_user_data.page_no));

                            if (pageNumbers == null) {
                                var pages = document.GetPages();
                                var pageNoList = new List<int>();
                                foreach (var page in pages) {
                                    pageNoList.Add(page.Number);
                                }
                                pageNumbers = pageNoList.ToArray();
                            }

                            var text = "";
                            foreach (var pno in pageNumbers)
                            {
                                var outer = document.GetPage(pno);
                                // Spans the whole page; PdfRectangle takes two corners, so 0,
                                // Height to Width, 0 covers it.
                                var rect = new PdfRectangle(0, outer.Height, outer.Width, 0);
                                // Each page's text is appended directly, with no separator between
                                // pages.
                                text += GetFormattedTextAndWords(outer.GetWords(), rect).Item1;
                            }
                            // AllText leaves o_type unset and outputs one string; the other two
                            // modes output a name-to-text dictionary.
                            outputData = new ExtractTextOutputUserData
                            {
                                pdf_extract_text = SanitizeData(text)
                            };
                            AddOutputVariable(runTaskData);
                            break;
                        case ExtractTextReadMode.FixedPosition:
                            var resultFixed = new Dictionary<string, string>();

                            foreach (var item in extr_user_data.fields)
                            {
                                var page = document.GetPage(item.page_no);
                                // AdjustDelta changes the stored field rectangle in place.
                                item.v_rect.AdjustDelta(deltaWidth, deltaHeight);
                                var extracted = GetFormattedTextAndWords(page.GetWords(), PDFRectangleFrom(item.v_rect)).Item1;
                                // Dictionary.Add throws ArgumentException if two fields share a
                                // name; the ?. lets a null result through unchanged.
                                resultFixed.Add(item.name, SanitizeData(extracted?.Trim()));
                            }

                            outputData = new ExtractTextOutputUserData
                            {
                                o_type = RPAUtils.OutputTypeValue(OutputType.dictionary),
                                pdf_extract_text = resultFixed
                            };
                            AddOutputVariable(runTaskData);
                            break;
                        case ExtractTextReadMode.KeyValue:
                            var result = new Dictionary<string, string>();

                            foreach (var item in extr_user_data.k_value)
                            {
                                item.v_rect.AdjustDelta(deltaWidth, deltaHeight);
                                // Searches outward from the stored page for the key and reads the
                                // value box relative to where the key was found.
                                var extracted = GetTextForKeyModelFromDocument(item, document);
                                result.Add(item.name, SanitizeData(extracted?.Trim()));
                            }

                            outputData = new ExtractTextOutputUserData
                            {
                                o_type = RPAUtils.OutputTypeValue(OutputType.dictionary),
                                pdf_extract_text = result
                            };
                            AddOutputVariable(runTaskData);
                            break;
                    }
                }
            } catch(ArgumentOutOfRangeException e)
            {
                throw new PDFPageNotFoundException(e.Message);
            }
            catch(PdfDocumentEncryptedException e)
            {
                // No password, or a wrong one, for a protected file.
                throw new IncorrectPDFPasswordException(e.Message);
            }
            catch(Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Removes NUL characters; null or empty input comes back as is.
        /// </summary>
        private string SanitizeData(string dataString)
        {
            if (string.IsNullOrEmpty(dataString)) return dataString;
            dataString = dataString.Replace('\0'.ToString(), string.Empty);
            return dataString;
        }

        /// <summary>
        /// Rebuilds layout from word boxes assuming 5 units per character. Words are taken in the
        /// given order, and only those fully inside inRect count. A word whose top is within 5
        /// units of the previous word's top, and which does not start a whole word-width left of
        /// it, stays on the same line after ceil(gap / 5) spaces. Otherwise it starts a new line
        /// indented floor((left - inRect.Left) / 5) spaces. Example: previous right 150, next left
        /// 161 gives ceil(11 / 5) = 3 spaces. Also returns the contained words.
        /// </summary>
        private Tuple<string, List<Word>> GetFormattedTextAndWords(IEnumerable<Word> words, PdfRectangle inRect)
        {
            logger.Entry($"{className}.GetFormattedTextAndWords");
            var formattedText = string.Empty;

            Word previousWord = null;
            double charWidth = 5;

            var ret_words = new List<Word>();

            // Returns at least one space: 0 or a negative count still gives " ", which is why
            // callers trim the start.
            string emptySpace(int noOfSpaces)
            {
                string a = " ";
                string ret = a;

                for (;noOfSpaces > 1; noOfSpaces--) {
                    ret += a;
                }

                return ret;
            }
            
            foreach (var word in words)
            {
                if (inRect.Contains(word.BoundingBox))
                {
                    ret_words.Add(word);
                    if (previousWord != null)
                    {
                        var distanceFromLast = word.BoundingBox.Left - previousWord.BoundingBox.Right;
                        var onSameLine = false;
                        if (Math.Abs(word.BoundingBox.Top - previousWord.BoundingBox.Top) < charWidth)
                        {
                            // Overlapping words, with a negative gap smaller than the previous
                            // word's width, stay on the line; ceil of a negative gap is zero or
                            // less, so they get one space.
                            if (distanceFromLast > -previousWord.BoundingBox.Width)
                            {
                                var noOfSpaces = (int)Math.Ceiling(distanceFromLast / charWidth);
                                formattedText += emptySpace(noOfSpaces);
                                onSameLine = true;
                            }
                        }
                        if (!onSameLine)
                        {
                            formattedText += "\n";
                            var startSpaces = (int)Math.Floor((word.BoundingBox.Left - inRect.Left) / charWidth);
                            formattedText += emptySpace(startSpaces);
                        }
                    }
                    else
                    {
                        var startSpaces = (int)Math.Floor((word.BoundingBox.Left - inRect.Left) / charWidth);
                        formattedText += emptySpace(startSpaces);
                    }
                    formattedText += word.Text;
                    previousWord = word;
                }
            }
            return Tuple.Create(formattedText, ret_words);
        }

        /// <summary>
        /// Shifts the value rect by the offset between the drawn key and the found key, then rounds
        /// outward to whole units. Example: key drawn at left 100, bottom 500 and found at 110, 480
        /// gives a shift of +10, -20, so value 200, 500, 300, 520 becomes 210, 480, 310, 500.
        /// </summary>
        private PdfRectangle GetRelativeValueRect(PdfRectangle indicatedRect, PdfRectangle actualRect, PdfRectangle valueRect)
        {
            double xDiff = actualRect.Left - indicatedRect.Left;
            double yDiff = actualRect.Bottom - indicatedRect.Bottom;

            double left = valueRect.Left + xDiff;
            double bottom = valueRect.Bottom + yDiff;
            double right = valueRect.Right + xDiff;
            double top = valueRect.Top + yDiff;

            return new PdfRectangle(Math.Floor(left), Math.Floor(bottom), Math.Ceiling(right), Math.Ceiling(top));
        }

        /// <summary>
        /// Tries the stored page first, then alternates pages after and before it. For page 3 of 5
        /// the order is 3, 3, 4, 2, 5, 1, and later out-of-range numbers are skipped up to the
        /// limit. KeyTextNotFoundException carries the key text when no page yields a match.
        /// </summary>
        private string GetTextForKeyModelFromDocument(ExtractTextUserDataKeyValue keyModel, PdfDocument document)
        {
            logger.Entry($"{className}.GetTextForKeyModelFromDocument");
            int limit = 5000;
            for (int i = 0; i <= limit; i++)
            {
                var pageNo = keyModel.page_no + i;
                if (pageNo <= document.NumberOfPages)
                {
                    var page = document.GetPage(pageNo);
                    var (done, extr_text) = GetTextForKeyModel(keyModel, page);
                    if (done) return extr_text;
                }
                pageNo = keyModel.page_no - i;
                if (pageNo > 0 && pageNo <= document.NumberOfPages)
                {
                    var page = document.GetPage(keyModel.page_no - i);
                    var (done, extr_text) = GetTextForKeyModel(keyModel, page);
                    if (done) return extr_text;
                }
            }

            throw new KeyTextNotFoundException(keyModel.text);
        }

        /// <summary>
        /// Returns whether the value was found and its text. With an anchor set, the scan first has
        /// to pass the anchor_ocur-th run of the anchor's tokens, and key matching starts only
        /// after it. Each word equal to the key's first token is framed by the stored bounding rect
        /// and re-read. Matches that pass the key pattern are counted until key_ocur is reached,
        /// and then the shifted value rect is read.
        /// </summary>
        private Tuple<bool, string> GetTextForKeyModel(ExtractTextUserDataKeyValue keyModel, Page page)
        {
            logger.Entry($"{className}.GetTextForKeyModel");
            var pageWords = page.GetWords();
            // Splitting a key text that holds only spaces or newlines leaves no token, and First()
            // throws.
            var firstWordOfText = keyModel.text.Split(new char[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries).First();
            var keyRect = PDFRectangleFrom(keyModel.k_rect);
            var valueRect = PDFRectangleFrom(keyModel.v_rect);

            int keyOccurrence = 1;

            var anchor = keyModel.anchor;
            var bypassKeyText = ExtensionClass.IsNonNullNonEmpty(anchor);

            string[] anchorNeedles = null;
            int anchorOccurrence = 1;
            if (bypassKeyText)
            {
                anchorNeedles = anchor.Split(new char[] { ' ', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                // A non-empty anchor_ocur replaces the default of 1 through TryParse.
                if (ExtensionClass.IsNonNullNonEmpty(keyModel.anchor_ocur))
                {
                    Int32.TryParse(keyModel.anchor_ocur, out anchorOccurrence);
                }
            }

            bool done = false;
            string extr_text = null;
            int i_compare = 0;
            for (int j = 0; j < pageWords.Count(); j++)
            {
                var pageWord = pageWords.ElementAt(j);
                    
                if (bypassKeyText)
                {   
                    /* Getting value without key text */
                    if (pageWord.Text == anchorNeedles[i_compare]) {
                        i_compare += 1;
                    } else
                    {
                        // Steps j back by the partial match so, after the loop's j++, scanning
                        // resumes one word past where that partial match began. For anchor
                        // "Invoice No" over "Invoice Invoice No", the second "Invoice" fails
                        // against "No", the scan restarts from it, and the anchor completes at
                        // "No".
                        j -= i_compare; // Reset Counter
                        i_compare = 0;  // Reset compare
                    }
                    // A full anchor run uses up one wanted occurrence. Until the count reaches
                    // zero, matching restarts; after that the word loop switches to key search
                    // from the next word.
                    if (anchorNeedles.Count() == i_compare)
                    {   
                        anchorOccurrence -= 1;
                        if (anchorOccurrence != 0) {
                            i_compare = 0;
                            continue;
                        }
                        bypassKeyText = false;
                    }
                } else if (pageWord.Text.Equals(firstWordOfText))
                {
                    var boundingAroundWord = GetBoundsAroundWord(pageWord, keyModel.b_rect);
                    var keyRectWithBoundingRect = GetKeyRectWithBoundingRect(boundingAroundWord, keyModel);
                    var formatTextWithWords = GetFormattedTextAndWords(pageWords, keyRectWithBoundingRect);
                    var keyText = formatTextWithWords.Item1.TrimStart();

                    if (CheckPattern(keyModel.key_match_pattern, keyModel.text, keyText))
                    {
                        // key_ocur counts only key matches that pass the pattern and, with an
                        // anchor, only those after it.
                        if (keyModel.key_ocur == keyOccurrence)
                        {
                            var valueRectWithAdjust = GetRelativeValueRect(keyRect, keyRectWithBoundingRect, valueRect);
                            extr_text = GetFormattedTextAndWords(pageWords, valueRectWithAdjust).Item1.TrimStart();
                            done = true;
                            break;
                        }
                        keyOccurrence += 1;
                    }
                }
            }

            return Tuple.Create(done, extr_text);
        }

        /// <summary>
        /// Case-sensitive comparison of the text read at the candidate against the stored key; any
        /// pattern other than contains, starts or ends needs an exact match.
        /// </summary>
        private bool CheckPattern(KeyMatchPattern pattern, string expectedKey, string extractedKey)
        {
            switch(pattern)
            {
                case KeyMatchPattern.contains:
                    return extractedKey.Contains(expectedKey);
                case KeyMatchPattern.starts:
                    return extractedKey.StartsWith(expectedKey);
                case KeyMatchPattern.ends:
                    return extractedKey.EndsWith(expectedKey);
                default:
                    return extractedKey.Equals(expectedKey);
            }
        }
    }
}
