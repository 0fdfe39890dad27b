/*
 * Configures and runs an OCR text-extraction task on top of Tesseract. Config sends the client an
 * image-reading request and registers a callback under a tick-count delegate id. The callback
 * answers key-text lookups and file dialogs. On confirmation it turns the client's rectangles into
 * a GetTextUserData, attaches base64 images and uploads the result, then unregisters and completes
 * the command. Run loads and preprocesses the source image and reads one of three things: the
 * whole page, fixed rectangles, or values placed relative to a key text found by walking Tesseract
 * words, optionally after an anchor phrase.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Tesseract;

namespace ZALLATRA.Ocr.Tasks
{
    /// <summary>
    /// Unqualified members such as logger, confData, userData, rpaCommand, zallatraAutomation,
    /// GetProcessedImage, GetScaledRect, GetTesseractEngine, CheckPattern and MakeStringSingleLine
    /// are not declared here, so they come from the OcrProcessing base.
    /// </summary>
    class GetText : OcrProcessing
    {
        /// <summary>
        /// Prefix for the method names passed to the logger.
        /// </summary>
        private static string className = "GetText";
        /// <summary>
        /// Stays null until Run reaches one of its three read modes; outputUserData exposes it.
        /// </summary>
        private ExtractTextOutputUserData outputData;
        public override bool ConfigureNeedsZALLATRAClient => true;

        public override IOutputUserData outputUserData => outputData;

        /// <summary>
        /// Only adds an entry log before the base check; the run-time check below is stricter.
        /// </summary>
        public override void ValidateConfigServerContract()
        {
            string methodName = className + ".ValidateConfigServerContract";
            logger.Entry(methodName);
            base.ValidateConfigServerContract();
        }

        /// <summary>
        /// Built by Config and read later by the client callback and by AbortConfigOperation.
        /// Config must therefore run first. Its delegateId is the key the callback is registered
        /// and removed under.
        /// </summary>
        private SocketIDPUserData idpConfigData;
        /// <summary>
        /// Returns true as soon as the request is sent. The real outcome arrives later through the
        /// callback, which completes rpaCommand; confOut and confIn are not touched.
        /// </summary>
        public override bool Config(ref object confOut, object confIn = null)
        {
            string methodName = className + ".Config";
            logger.Entry(methodName);
            // Holds the files offered to the client: recent paths that still exist, plus the
            // field_indicate image appended below.
            List<SocketIDPFilesUserData> socketFileData = new List<SocketIDPFilesUserData>();

            // The tick count serves as the delegate key. maxLimit starts at 50 and can only shrink
            // below.
            idpConfigData = new SocketIDPUserData
            {
                screenshotSaveFolderPath = Application.UserAppDataPath,
                documentType = SocketDocumentType.image,
                delegateId = NativeUtils.GetTickCount(),
                maxLimit = 50
            };
            // Stays 0 unless ret_obj.arr_info[0] has an "index" entry. It selects the stored field
            // or key-value in both switch branches, and the callback's server-text case reads it
            // again.
            int fieldIndex = 0;
            if (confData.rec_paths != null)
            {
                foreach (var recentFile in confData.rec_paths)
                {
                    // Recent paths whose files no longer exist are skipped without logging.
                    if (File.Exists(recentFile.value))
                        socketFileData.Add(SocketIDPFilesUserData.Create(recentFile.value));
                }
            }
            if (confData.sub_type == "field_indicate")
            {
                //field reader
                idpConfigData.isMultiple = confData.is_multiple;
                OcrUserData ocrUserData = confData.adtnl_info.task_config.ocr_user_data;
                // Only the first stored path is checked. Because this throws before
                // AddClientDataDelegate runs, a missing file leaves no callback registered.
                if (!File.Exists(ocrUserData.path[0].value))
                {
                    logger.Error(methodName, ocrUserData.path[0].value + " is not found");
                    throw new FileNotFoundException();
                }
                socketFileData.Add(new SocketIDPFilesUserData() { path = ocrUserData.path[0].value });
                Dictionary<string, object>[] arr_info = confData.ret_obj.arr_info;
                // A null or empty arr_info, or a first entry without "index", keeps fieldIndex at
                // 0.
                if (arr_info != null && arr_info.Length > 0)
                {
                    object outIndex = null;
                    if (arr_info[0].TryGetValue("index", out outIndex))
                    {
                        fieldIndex = Convert.ToInt32(outIndex);
                    }
                }
                switch (ocrUserData.get_text.r_mode)
                {
                    case SearchMode.FixedPosition:
                        idpConfigData.readMode = SocketIDPReadMode.fixedPosition;
                        SocketFieldModel field = null;
                        {
                            // With no stored fields, or an index past the end, an empty field
                            // model is sent and maxLimit drops by fieldIndex. For example,
                            // fieldIndex 3 gives 50 - 3 = 47, while index 0 leaves 50.
                            if (ocrUserData.get_text.fields == null || fieldIndex > ocrUserData.get_text.fields.Length - 1)
                            {
                                field = new SocketFieldModel();
                                idpConfigData.maxLimit = fieldIndex > 0 ? idpConfigData.maxLimit - fieldIndex : idpConfigData.maxLimit;
                            }
                            else
                            {
                                GetTextUserDataField fieldData = ocrUserData.get_text.fields[fieldIndex];
                                field = new SocketFieldModel
                                {
                                    name = fieldData.name,
                                    valueRect = fieldData.v_rect
                                };
                            }
                            idpConfigData.individualIndicateField = field;
                        }
                        break;
                    case SearchMode.KeyValue:
                        idpConfigData.readMode = SocketIDPReadMode.keyValue;
                        SocketKeyValueModel keyVal = null;
                        {
                            // Same fallback as the fixed-position branch: an empty key-value
                            // model, and maxLimit reduced by a positive fieldIndex.
                            if (ocrUserData.get_text.k_value == null || fieldIndex > ocrUserData.get_text.k_value.Length - 1)
                            {
                                keyVal = new SocketKeyValueModel();
                                idpConfigData.maxLimit = fieldIndex > 0 ? idpConfigData.maxLimit - fieldIndex : idpConfigData.maxLimit;
                            }
                            else
                            {
                                GetTextUserDataKeyValue keyValue = ocrUserData.get_text.k_value[fieldIndex];
                                //Convert the Top left coordinate to bottom left
                                using (var pix = Pix.LoadFromFile(ocrUserData.path[0].value))
                                {
                                    // The image is loaded only to learn its height. The flip gives
                                    // |height - y|, so in a 1000-pixel-tall image y 300 becomes
                                    // 700.
                                    keyValue.v_rect.y = Math.Abs(pix.Height - keyValue.v_rect.y);
                                }
                                keyVal = new SocketKeyValueModel
                                {
                                    name = keyValue.name,
                                    keyRect = keyValue.k_rect,
                                    valueRect = keyValue.v_rect
                                };
                            }
                            // This is set even when it is an empty model, so later non-null checks
                            // only tell whether the KeyValue branch of field_indicate ran.
                            idpConfigData.individualIndicatekeyVal = keyVal;
                        }
                        break;
                }
            }

            // Assigned after the field_indicate branch so that the image appended there is
            // included.
            idpConfigData.files = socketFileData;
            ZALLATRAClientController clientController = ZALLATRAClientController.Default;
            // Runs for each message the client sends under this delegate id, dispatched on
            // subType. It captures confData, idpConfigData and fieldIndex from Config.
            clientController.AddClientDataDelegate(idpConfigData.delegateId, (dataType, socketData) =>
            {
                switch (socketData.subType)
                {
                    case SocketDataSubType.GetFieldName:
                        //Plugin process is receiving fieldName image for a specific the user click
                        if (socketData is SocketGetKeyText socketGet)
                        {
                            // Reads the text inside the rectangle the user clicked and sends it
                            // back as one line under the same subtype.
                            using (var pix = Pix.LoadFromFile(socketGet.filePath))
                            {
                                // Outside field_indicate the image is used unprocessed at scale 1.
                                // In field_indicate the stored scale string is parsed and the
                                // stored preprocessing is applied.
                                float scaleValue = 1; Pix _pix = pix;
                                if (confData.sub_type == "field_indicate")
                                {
                                    GetTextUserData gtud = confData.adtnl_info.task_config.ocr_user_data.get_text;
                                    scaleValue = float.Parse(gtud.scale);
                                    _pix = GetProcessedImage(gtud, _pix);
                                }

                                // A conditional using disposes the processed copy only when
                                // GetProcessedImage returned a different Pix. The original stays
                                // owned by the outer using, and a null resource is allowed.
                                using (_pix != pix ? _pix : null)
                                {
                                    // If GetScaledRect yields something that is not a Rect, the
                                    // as-cast gives null and GetTextFromImage reads the whole
                                    // image.
                                    socketGet.keyText = GetTextFromImage(_pix, GetScaledRect(socketGet.keyRect, scaleValue) as Rect);
                                }
                                socketGet.keyText = MakeStringSingleLine(socketGet.keyText);
                                clientController.SendDataToClient(SocketDataType.OCRConfiguration, socketGet, SocketDataSubType.GetFieldName);
                            }
                        }
                        break;
                    case SocketDataSubType.OCRConfigOutPut:
                        #region OCRConfigOutPut
                        // The client's final answer: confirmed, cancelled, or a timeout flag
                        // carried by either.
                        SocketIDPConfigConfirmData confirmData = (SocketIDPConfigConfirmData)socketData;
                        switch (confirmData.result)
                        {
                            case IDPConfigResult.confirmed:
                                try
                                {
                                    GetTextUserData gtfr = null;
                                    // Both collections are keyed by the same generated file names,
                                    // so each uploaded file pairs with its base64 copy.
                                    List<UploadFileInfo> finalUploadFiles = new List<UploadFileInfo>();
                                    Dictionary<string, string> imgContents = new Dictionary<string, string>();
                                    switch (confirmData.readMode)
                                    {
                                        case SocketIDPReadMode.fixedPosition:
                                            List<GetTextUserDataField> fields = new List<GetTextUserDataField>();
                                            // Numbering starts at 1. The first field gets
                                            // FileUniqueNameForIndex(1) and form field "file1",
                                            // the second "file2", and so on.
                                            int fieldNam = 1;
                                            foreach (var field in confirmData.fields)
                                            {
                                                string fName = RPAUtils.FileUniqueNameForIndex(fieldNam);
                                                fields.Add(new GetTextUserDataField
                                                {
                                                    image = fName,
                                                    name = field.name,
                                                    v_rect = field.valueRect
                                                });
                                                finalUploadFiles.Add(new UploadFileInfo
                                                {
                                                    path = field.valueImgPath,
                                                    fieldName = "file" + fieldNam,
                                                    name = fName
                                                });
                                                // Dictionary.Add throws on a repeated name, and that
                                                // lands in the catch below like any other failure.
                                                imgContents.Add(fName, RPAUtils.Base64StringFromImage(field.valueImgPath));
                                                fieldNam++;
                                            }
                                            gtfr = new GetTextUserData
                                            {
                                                fields = fields.ToArray(),
                                                r_mode = SearchMode.FixedPosition
                                            };
                                            break;
                                        case SocketIDPReadMode.keyValue:
                                            List<GetTextUserDataKeyValue> keyVals = new List<GetTextUserDataKeyValue>();
                                            int keyValNam = 1;
                                            // The confirmed image is recognised once, and every
                                            // key rectangle is then read from that same Page by
                                            // moving its region of interest.
                                            using (Pix pix = Pix.LoadFromFile(confirmData.path))
                                            {
                                                using (TesseractEngine engine = GetTesseractEngine())
                                                {
                                                    using (Page page = engine.Process(pix))
                                                    {
                                                        foreach (var keyVal in confirmData.keyValues)
                                                        {
                                                            //Convert the Top left coordinate to bottom left
                                                            keyVal.valueRect.y = Math.Abs(pix.Height - keyVal.valueRect.y);

                                                            string fName = RPAUtils.FileUniqueNameForIndex(keyValNam);
                                                            GetTextUserDataKeyValue keyValData = new GetTextUserDataKeyValue();
                                                            // Server data is used only when field_indicate
                                                            // prepared a key-value and the client marks this
                                                            // entry. Key text, rectangles, occurrence and match
                                                            // settings are then copied from stored entry
                                                            // fieldIndex, and anchors only when they are
                                                            // non-empty.
                                                            if (idpConfigData.individualIndicatekeyVal != null && keyVal.useTextFromServer)
                                                            {
                                                                //Taking values from server instead of from user
                                                                GetTextUserDataKeyValue gtudkv = confData.adtnl_info.task_config.ocr_user_data.get_text.k_value[fieldIndex];
                                                                keyValData.text = gtudkv.text;
                                                                keyValData.key_ocur = gtudkv.key_ocur;
                                                                keyValData.b_rect = gtudkv.b_rect;
                                                                keyValData.k_rect = gtudkv.k_rect;
                                                                keyValData.key_match = gtudkv.key_match;
                                                                if (gtudkv.anchor.IsNonNullNonEmpty())
                                                                {
                                                                    keyValData.anchor = gtudkv.anchor;
                                                                }
                                                                if (gtudkv.anchor_ocur.IsNonNullNonEmpty())
                                                                {
                                                                    keyValData.anchor_ocur = gtudkv.anchor_ocur;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                //Constructing value from user
                                                                page.RegionOfInterest = new Tesseract.Rect(keyVal.keyRect.x, keyVal.keyRect.y, keyVal.keyRect.width, keyVal.keyRect.height);
                                                                keyValData.text = page.GetText().TrimEnd('\n');
                                                                keyValData.k_rect = keyVal.keyRect;
                                                                keyValData.b_rect = GetkeyBoundingRect(page, keyVal.keyRect);
                                                                keyValData.key_ocur = GetKeyTextOccurrence(page, pix, keyValData.text, keyVal.keyRect, keyValData.b_rect);
                                                            }
                                                            keyValData.image = fName;
                                                            keyValData.name = keyVal.name;
                                                            keyValData.v_rect = keyVal.valueRect;
                                                            keyVals.Add(keyValData);
                                                            finalUploadFiles.Add(new UploadFileInfo
                                                            {
                                                                path = keyVal.keyImgPath,
                                                                fieldName = "file" + keyValNam,
                                                                name = fName
                                                            });
                                                            imgContents.Add(fName, RPAUtils.Base64StringFromImage(keyVal.keyImgPath));
                                                            keyValNam++;
                                                        }
                                                    }
                                                }
                                            }
                                            gtfr = new GetTextUserData
                                            {
                                                k_value = keyVals.ToArray(),
                                                r_mode = SearchMode.KeyValue
                                            };
                                            break;
                                        default:
                                            break;
                                    }

                                    // The confirmed image becomes the single File path of the new
                                    // configuration.
                                    BrowsePath[] execPath = new BrowsePath[] {
                                        new BrowsePath
                                        {
                                            type = BrowseType.File,
                                            value = confirmData.path
                                        }
                                    };
                                    OcrUserData ocrUserData = new OcrUserData
                                    {
                                        path = execPath,
                                        get_text = gtfr
                                    };
                                    // For field_indicate, the new data is returned through
                                    // ret_obj. exec_path and ocr_user_data are filled only when
                                    // the stored configuration had no exec_path. Otherwise both
                                    // are always set and rec_paths is cleared.
                                    if (confData.sub_type == "field_indicate")
                                    {
                                        confData.ret_obj.ret_value = new RPAConfig
                                        {
                                            ocr_user_data = ocrUserData
                                        };
                                        if(confData.adtnl_info.task_config.ocr_user_data.exec_path == null)
                                        {
                                            ocrUserData.exec_path = execPath;
                                            confData.ocr_user_data = ocrUserData;
                                        }
                                    }
                                    else
                                    {
                                        ocrUserData.exec_path = execPath;
                                        confData.ocr_user_data = ocrUserData;
                                        confData.rec_paths = null;
                                    }
                                    // Cleared only after every read of adtnl_info above, which is
                                    // why this comes last before the upload.
                                    confData.adtnl_info = null;

                                    confData.img_cnt_obj = imgContents;

                                    // The configuration and the image files go up together; the
                                    // image names inside gtfr match the UploadFileInfo names.
                                    zallatraAutomation.SendBulkConfigData(confData, finalUploadFiles);
                                }
                                catch (Exception ex)
                                {
                                    // A failure here ends the configuration as a cancel does: the delegate is removed
                                    // and the command completes with the error.
                                    logger.Exception(methodName, ex);
                                    clientController.RemoveClientDataDelegate(idpConfigData.delegateId);
                                    rpaCommand.CompleteCommand(ZALLATRACommand.ErrorCodeFor(ex), ex.Message);
                                    break;
                                }

                                // Reached only when the upload did not throw. The command then
                                // completes as a timeout if the client flagged one, or with no
                                // error otherwise.
                                clientController.RemoveClientDataDelegate(idpConfigData.delegateId);

                                if (confirmData.timedOut)
                                {
                                    var errorCode = ErrorCode.operationTimeout;
                                    rpaCommand.CompleteCommand(errorCode, ErrorConstants.GetErrorMsg(errorCode));
                                }
                                else
                                {
                                    rpaCommand.CompleteCommand(ErrorCode.none, null);
                                }
                                break;
                            case IDPConfigResult.cancelled:
                                // A cancel ends the command as cancelled by the user, or as a
                                // timeout when the client reports one. Nothing is saved.
                                var configErrorCode = confirmData.timedOut ? ErrorCode.operationTimeout : ErrorCode.userCancelledOperation;
                                rpaCommand.CompleteCommand(configErrorCode, ErrorConstants.GetErrorMsg(configErrorCode));
                                // Removed after completion; unlike the confirmed path, nothing is
                                // uploaded.
                                clientController.RemoveClientDataDelegate(idpConfigData.delegateId);
                                break;
                            default:
                                break;
                        }
                        break;
                    #endregion
                    case SocketDataSubType.OpenFileDialog:
                        // Opens the file dialog on this side with the client's filter and window
                        // handle, then returns the chosen path in the same message.
                        if (socketData is OpenFileSocketData _socketData)
                        {
                            _socketData.path = RPAUtils.OpenFileDialogAndGetPath(_socketData.filter, _socketData.windowHandle);
                            clientController.SendDataToClient(SocketDataType.OCRConfiguration, _socketData, SocketDataSubType.OpenFileDialog);
                        }
                        break;
                    default:
                        break;
                }
            });
            // Sent after the delegate is registered, so that any reply from the client already
            // finds the callback.
            clientController.SendDataToClient(SocketDataType.OCRConfiguration, idpConfigData, SocketDataSubType.None);
            return true;
        }

        /// <summary>
        /// Hides the client UI, drops the callback and ends the command as agentExited. It relies
        /// on Config having built idpConfigData.
        /// </summary>
        public override void AbortConfigOperation()
        {
            string methodName = className + ".AbortConfigOperation";
            logger.Entry(methodName);
            ZALLATRAClientController clientController = ZALLATRAClientController.Default;
            clientController.SendDataToClient(SocketDataType.Hide, null, SocketDataSubType.None);
            clientController.RemoveClientDataDelegate(idpConfigData.delegateId);
            rpaCommand.CompleteCommand(ErrorCode.agentExited, ErrorConstants.GetErrorMsg(ErrorCode.agentExited));
        }

        /// <summary>
        /// Returns the union of all word boxes Tesseract finds inside position. delta_x is the
        /// distance from the first word's left edge to the leftmost edge: with first-word X1 40 and
        /// another word at 30, minX is 30 and delta_x is 10.
        /// </summary>
        private RectWithDelX GetkeyBoundingRect(Page page, Rect position)
        {
            string methodName = className + ".GetkeyBoundingRect";
            logger.Entry(methodName);
            try
            {
                int minX = int.MaxValue;
                int minY = int.MaxValue;
                int maxX = int.MinValue;
                int maxY = int.MinValue;
                // 0 marks "first word not seen yet", so a first word starting at X1 0 lets the
                // next word replace it.
                int minXC = 0;

                // Moves the region of interest of the shared page, which later readers of the page
                // must reset.
                page.RegionOfInterest = new Tesseract.Rect(position.x, position.y, position.width, position.height);
                using (var iter = page.AnalyseLayout())
                {
                    iter.Begin();
                    do
                    {
                        if (iter.TryGetBoundingBox(PageIteratorLevel.Word, out Tesseract.Rect bounds))
                        {
                            minX = Math.Min(minX, bounds.X1);
                            minY = Math.Min(minY, bounds.Y1);
                            maxX = Math.Max(maxX, bounds.X1 + bounds.Width);
                            maxY = Math.Max(maxY, bounds.Y1 + bounds.Height);
                            if (minXC == 0)
                                minXC = bounds.X1;
                        }
                    } while (iter.Next(PageIteratorLevel.Word));
                }
                return new RectWithDelX
                {
                    x = minX,
                    y = minY,
                    width = maxX - minX,
                    height = maxY - minY,
                    delta_x = Math.Abs(minXC - minX)
                };
            }
            catch (Exception ex)
            {
                // Any failure is logged and the method returns null instead of a rectangle.
                logger.Exception(methodName, ex);
            }
            return null;
        }

        /// <summary>
        /// Walks the whole page in reading order, counting places where the key text matches. It
        /// returns the 1-based count of the match lying strictly inside keyRect. If none lies
        /// inside, it returns 1 plus the number of matches outside; if "Total" matches twice before
        /// the one inside the rect, the result is 3.
        /// </summary>
        private int GetKeyTextOccurrence(Page page, Pix pix, string keyText, Rect keyRect, Rect bRect)
        {
            string methodName = className + ".GetKeyTextOccurrence";
            logger.Entry(methodName);
            int occurrence = 1;
            try
            {
                // Newlines become spaces, and empty pieces are dropped. An empty key text leaves
                // keyArr empty, so keyArr[0] throws, is caught, and 1 is returned.
                string[] keyArr = keyText.Replace("\n", " ").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                // Resets the region that GetkeyBoundingRect narrowed, so the search covers the
                // full image.
                page.RegionOfInterest = new Tesseract.Rect(0, 0, pix.Width, pix.Height);
                using (ResultIterator iter = page.GetIterator())
                {
                    iter.Begin();
                    do
                    {
                        string s = iter.GetText(PageIteratorLevel.Block);
                        // Blocks are tested first for containing the first key word. Only matching
                        // blocks are walked word by word, and Next(Block, Word) stops at the
                        // block's end.
                        if (s?.Contains(keyArr[0]) == true)
                        {
                            do
                            {
                                s = iter.GetText(PageIteratorLevel.Word);
                                if (s?.Equals(keyArr[0]) == true && iter.TryGetBoundingBox(PageIteratorLevel.Word, out Tesseract.Rect bounds))
                                {
                                    //When there is a possibility of finding the text in more places, 
                                    //Need to check whether actually it's at the position we found before, using the bounding rect we computed before
                                    //Especially when searching for more than one word
                                    if (keyArr.Count() > 1)
                                    {
                                        // For multi-word keys, a candidate key area is rebuilt
                                        // from the matching word's position. It is offset by the
                                        // gap between keyRect and bRect and given keyRect's size,
                                        // then re-read. With keyRect.x 100, bRect.x 108 and the
                                        // word at X1 508, the candidate x is 500.
                                        Rect _keyRect = new Rect();
                                        _keyRect.x = bounds.X1 - Math.Abs(keyRect.x - bRect.x);
                                        _keyRect.y = bounds.Y1 - Math.Abs(keyRect.y - bRect.y);
                                        _keyRect.width = keyRect.width;
                                        _keyRect.height = keyRect.height;

                                        s = GetTextFromImage(pix, _keyRect)?.Replace("\n", " ");
                                    }
                                    if (s?.Contains(keyText) == true)
                                    {
                                        // The comparisons are strict, so a word box touching the
                                        // edge of keyRect counts as outside and raises the
                                        // occurrence.
                                        if (bounds.X1 > keyRect.x && bounds.X2 < keyRect.x + keyRect.width &&
                                            bounds.Y1 > keyRect.y && bounds.Y2 < keyRect.y + keyRect.height)
                                        {
                                            return occurrence;
                                        }
                                        else
                                            occurrence++;
                                    }
                                }
                            } while (iter.Next(PageIteratorLevel.Block, PageIteratorLevel.Word));
                        }
                    } while (iter.Next(PageIteratorLevel.Block));
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            return occurrence;
        }

        public override void ValidateRunServerContract()
        {
            logger.Entry(className + ".ValidateRunServerContract");
            base.ValidateRunServerContract();
            // Running requires an image path, get_text settings and a scale string; the base check
            // runs first.
            if (userData.exec_path == null ||
                userData.get_text == null || userData.get_text.scale == null)
            {
                throw new InvalidServerContractException("Invalid Server Contract");
            }
        }

        public override void Run()
        {
            string methodName = className + ".Run";
            logger.Entry(methodName);
            try
            {
                // Only the path after text replacement is checked for existence.
                var execPath = rpaCommand.ReplaceText(userData.exec_path[0].value, 1);
                if (!File.Exists(execPath))
                {
                    logger.Error(methodName, execPath + " is not found");
                    throw new System.IO.FileNotFoundException();
                }
                GetTextUserData gtud = userData.get_text;
                using (var pix = GetTheSourceImage())
                {
                    // procImg may be pix itself or a new Pix, and the conditional using below
                    // disposes only the new one.
                    Pix procImg = GetProcessedImage(gtud, pix);
                    // The scale string also goes through text replacement. A value of 1 leaves
                    // every stored rectangle unchanged.
                    float scaleValue = float.Parse(rpaCommand.ReplaceText(gtud.scale, 1));
                    using (procImg != pix ? procImg : null)
                    using (TesseractEngine engine = GetTesseractEngine())
                    {
                        using (Page page = engine.Process(procImg))
                        {
                            GetTextUserData gtd = userData.get_text;
                            Dictionary<string, string> outputValues = null;
                            switch (gtd.r_mode)
                            {
                                case SearchMode.EntireText:
                                    outputData = new ExtractTextOutputUserData
                                    {
                                        ocr_extract_text = page.GetText().TrimEnd('\n')
                                    };
                                    AddOutputVariable(runTaskData);
                                    break;
                                case SearchMode.FixedPosition:
                                    outputValues = new Dictionary<string, string>();
                                    foreach (GetTextUserDataField field in gtd.fields)
                                    {
                                        if (scaleValue != 1)
                                        {
                                            // The scaled rect is written back onto the field
                                            // object held in userData.
                                            field.v_rect = GetScaledRect(field.v_rect, scaleValue) as Rect;
                                        }

                                        // Each field moves the region of interest of the one page
                                        // built from the processed image.
                                        page.RegionOfInterest = new Tesseract.Rect(field.v_rect.x, field.v_rect.y, field.v_rect.width, field.v_rect.height);
                                        // A repeated field name makes Add throw, which the catch
                                        // logs and rethrows.
                                        outputValues.Add(field.name, page.GetText().TrimEnd('\n'));
                                    }
                                    outputData = new ExtractTextOutputUserData()
                                    {
                                        o_type = RPAUtils.OutputTypeValue(OutputType.dictionary),
                                        ocr_extract_text = outputValues
                                    };
                                    AddOutputVariable(runTaskData);
                                    break;
                                case SearchMode.KeyValue:
                                    outputValues = new Dictionary<string, string>();
                                    foreach (GetTextUserDataKeyValue keyData in gtd.k_value)
                                    {
                                        if (scaleValue != 1)
                                        {
                                            // All three rectangles are scaled before the search,
                                            // because both the key search and the value offset use
                                            // them.
                                            keyData.b_rect = GetScaledRect(keyData.b_rect, scaleValue) as RectWithDelX;
                                            keyData.v_rect = GetScaledRect(keyData.v_rect, scaleValue) as Rect;
                                            keyData.k_rect = GetScaledRect(keyData.k_rect, scaleValue) as Rect;
                                        }

                                        // Throws KeyTextNotFoundException when the key is absent,
                                        // which ends Run through the catch.
                                        Rect keyLocation = SearchAndGetKeyTextLocation(page, procImg, keyData);
                                        string valueString = ComputeValueRegionAndGetText(keyData, procImg, keyLocation);
                                        outputValues.Add(keyData.name, valueString);
                                    }
                                    outputData = new ExtractTextOutputUserData()
                                    {
                                        o_type = RPAUtils.OutputTypeValue(OutputType.dictionary),
                                        ocr_extract_text = outputValues
                                    };
                                    AddOutputVariable(runTaskData);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
                throw ex;
            }
        }

        private Pix GetTheSourceImage()
        {
            string methodName = className + ".GetTheSourceImage";
            logger.Entry(methodName);
            //Here the user can provide screen | image | foreGroundWindow
            switch (OcrSource.Image)
            {
                case OcrSource.Screen:
                    return GetImageOfTheScreen();
                case OcrSource.Image:
                    return Pix.LoadFromFile(rpaCommand.ReplaceText(userData.exec_path[0].value, 1));
                default:
                    throw new Exception("Invalid source provided");
            }
        }

        /// <summary>
        /// Each call creates its own engine and page, so it leaves the caller's page and region
        /// untouched. A null position reads the whole image, and any failure is logged and gives
        /// null.
        /// </summary>
        private string GetTextFromImage(Pix image, Rect position)
        {
            string methodName = className + ".GetTextFromImage";
            logger.Entry(methodName);
            try
            {
                using (TesseractEngine engine = GetTesseractEngine())
                {
                    using (Page page = engine.Process(image))
                    {
                        if (position != null)
                            page.RegionOfInterest = new Tesseract.Rect(position.x, position.y, position.width, position.height);
                        return page.GetText().TrimEnd('\n');
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            return null;
        }

        /// <summary>
        /// Walks every word of the page. When an anchor is set, it first matches the anchor phrase
        /// at its requested occurrence, and only later words are tested as keys. It returns the
        /// estimated key rectangle of the key_ocur-th match, counted from 1. Failing that, or after
        /// a caught exception, it throws KeyTextNotFoundException.
        /// </summary>
        private Rect SearchAndGetKeyTextLocation(Page page, Pix image, GetTextUserDataKeyValue keyData)
        {
            string methodName = className + ".SearchAndGetKeyTextLocation";
            logger.Entry(methodName);
            try
            {
                int occurrence = 1;
                bool searchConditionSatisfied = true;
                string[] keyArr = keyData.text.Replace("\n", " ").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                //searchConditionSatisfied will be false only when anchor text is provided
                int _outer = 0; int _anchor_ocr = 0;
                string[] anchorArr = null;
                if (keyData.anchor.IsNonNullNonEmpty())
                {
                    searchConditionSatisfied = false;
                    anchorArr = keyData.anchor.Replace("\n", " ").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // anchor_ocur is 1-based and becomes a count of complete anchor matches to
                    // skip: "2" skips one. A missing or non-numeric value stays 0, so the first
                    // anchor match is used.
                    if (Int32.TryParse(keyData.anchor_ocur, out _anchor_ocr))
                    {
                        _anchor_ocr--;
                    }
                }

                using (ResultIterator iter = page.GetIterator())
                {
                    iter.Begin();
                    do
                    {
                        string s = iter.GetText(PageIteratorLevel.Word);
                        if (!searchConditionSatisfied)
                        {
                            // _outer is the index of the next expected anchor word. For anchor
                            // "Bill To", "Bill" moves it to 1 and "To" completes the phrase. A
                            // word matching neither resets it to 0, and a fresh "Bill" mid-phrase
                            // restarts it at 1.
                            if (s?.Equals(anchorArr[_outer]) == true || s?.Equals(anchorArr[0]) == true)
                            {
                                if (_outer == anchorArr.Count() - 1 && s.Equals(anchorArr[_outer]))
                                {
                                    if (_anchor_ocr > 0)
                                    {
                                        _anchor_ocr--;
                                        _outer = 0;
                                    }
                                    else
                                    {
                                        // The word that completes the anchor is not itself tested
                                        // as a key; testing starts with the next word.
                                        searchConditionSatisfied = true;
                                    }
                                }
                                else
                                {
                                    if (_outer > 0 && s.Equals(anchorArr[0]))
                                    {
                                        _outer = 0;
                                    }
                                    _outer++;
                                }
                            }
                            else
                            {
                                _outer = 0;
                            }
                        }
                        else if (iter.TryGetBoundingBox(PageIteratorLevel.Word, out Tesseract.Rect bounds))
                        {
                            Rect keyRect = new Rect();
                            // Estimates the key rectangle from the word box. It shifts left by the
                            // stored gap between k_rect and b_rect and by delta_x, and up by the y
                            // gap. With k_rect.x 100, b_rect.x 110, delta_x 5 and the word at X1
                            // 410, x becomes 395.
                            keyRect.x = bounds.X1 - Math.Abs(keyData.k_rect.x - keyData.b_rect.x) - keyData.b_rect.delta_x;
                            keyRect.y = bounds.Y1 - Math.Abs(keyData.k_rect.y - keyData.b_rect.y);

                            // Single-word keys compare the word's own text and return a rect with
                            // only x and y set. ComputeValueRegionAndGetText then overwrites width
                            // and height.
                            if (keyArr.Count() > 1)
                            {
                                keyRect.width = keyData.k_rect.width;
                                keyRect.height = keyData.k_rect.height;
                                s = GetTextFromImage(image, keyRect)?.Replace("\n", " ");
                            }
                            // Only matches accepted by CheckPattern count toward key_ocur.
                            if (s.IsNonNullNonEmpty() && CheckPattern(keyData.key_match_pattern, keyData.text, s))
                            {
                                if (occurrence == keyData.key_ocur)
                                {
                                    return keyRect;
                                }
                                occurrence++;
                            }
                        }
                    } while (iter.Next(PageIteratorLevel.Word));
                }
            }
            catch (Exception ex)
            {
                logger.Exception(methodName, ex);
            }
            throw new KeyTextNotFoundException(keyData.text);
        }

        /// <summary>
        /// Turns the found key position into the value area by adding the stored offset from k_rect
        /// to v_rect and taking v_rect's size. Both keyRegion and keyValue.v_rect are changed in
        /// place.
        /// </summary>
        private string ComputeValueRegionAndGetText(GetTextUserDataKeyValue keyValue, Pix pix, Rect keyRegion)
        {
            string methodName = className + ".ComputeValueRegionAndGetText";
            logger.Entry(methodName);
            //Convert the Bottom left coordinate of valueRect to top left
            keyValue.v_rect.y = Math.Abs(pix.Height - keyValue.v_rect.y);

            // With the key found at (395, 200), k_rect at (100, 50) and v_rect after the flip at
            // (300, 60, 120, 20), the value is read from x 595, y 210, 120 by 20.
            keyRegion.x = keyRegion.x + keyValue.v_rect.x - keyValue.k_rect.x;
            keyRegion.y = keyRegion.y + keyValue.v_rect.y - keyValue.k_rect.y;
            keyRegion.width = keyValue.v_rect.width;
            keyRegion.height = keyValue.v_rect.height;
            return GetTextFromImage(pix, keyRegion);
        }
    }

}
