/*
 * Drives an OCR text-extraction task in two phases. Config builds an IDP request listing the files
 * and, for the field-indicate subtype, the one field being edited. It registers a delegate keyed
 * by a tick-count id, then sends the request to the client; the delegate answers the client's
 * follow-ups: OCR of a key region, a file dialog, and the final confirm or cancel. A confirm is
 * rebuilt into a GetTextUserData and sent with SendBulkConfigData. Run loads the image from
 * exec_path, runs Tesseract and returns the whole text, the text of fixed rectangles, or values
 * found relative to a searched key text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Tesseract;

namespace ZALLATRA.Ocr.Tasks
{
    /// <summary>
    /// Config and Run share state only through fields: idpConfigData, set by Config, is read by the
    /// client delegate and by AbortConfigOperation, while outputData is set by Run and exposed
    /// through outputUserData.
    /// </summary>
    internal class TextExists : OcrProcessing
    {
        private static string classname = "GetText";
        /// <summary>
        /// Stays null until Run finishes one of its three read modes; outputUserData hands it out
        /// as is.
        /// </summary>
        private ExtractTextOutputUserData outputData;

        public override bool ConfigureNeedsZALLATRAClient
        {
            get { return true; }
        }

        /// <summary>
        /// Returns whatever the last Run stored, or null if no read mode has completed.
        /// </summary>
        public override IOutputUserData outputUserData
        {
            get { return outputData; }
        }

        /// <summary>
        /// Only adds an entry log before the base class check.
        /// </summary>
        public override void ValidateConfigServerContract()
        {
            var logName = classname + ".ValidateConfigServerContract";
            logger.Entry(logName);
            base.ValidateConfigServerContract();
        }

        /// <summary>
        /// Created in each Config call; AbortConfigOperation reads its delegateId, so it expects
        /// Config to have run first.
        /// </summary>
        private SocketIDPUserData idpConfigData;

        public override bool Config(ref object confOut, object confIn = null)
        {
            var logName = classname + ".Config";
            logger.Entry(logName);

            // The base result is returned unchanged at the end; the real outcome of configuration
            // arrives later through the delegate and rpaCommand.CompleteCommand.
            var returnstatus = base.Config(ref confOut, confIn);

            var filePathItems = new List<SocketIDPFilesUserData>();

            // delegateId comes from the tick count and is the key used both to register and to
            // remove this session's delegate.
            idpConfigData = new SocketIDPUserData
            {
                screenshotSaveFolderPath = Application.UserAppDataPath,
                documentType = SocketDocumentType.image,
                delegateId = NativeUtils.GetTickCount()
            };

            // Defaults to 0, the first entry; in field-indicate mode it is replaced by the "index"
            // value of ret_obj.arr_info[0] when present.
            var fieldIndex = 0;

            // Each recorded path becomes a file item with its password; a null rec_paths simply
            // adds none.
            if (confData.rec_paths != null)
            {
                foreach (var recFile in confData.rec_paths)
                {
                    filePathItems.Add(SocketIDPFilesUserData.Create(recFile.value, recFile.password));
                }
            }

            // maxLimit starts at 50 and is only lowered when fieldIndex points past the existing
            // entries, by the value of fieldIndex.
            idpConfigData.maxLimit = 50;
            // Only the field-indicate subtype sets a read mode and an individual field; any other
            // subtype sends just the file list with maxLimit 50.
            if (confData.sub_type == ZALLATRA.PDFProcessing.IDPSubtypeConstants.fieldIndicate)
            {
                idpConfigData.isMultiple = confData.is_multiple;
                var ocrUserData = confData.adtnl_info.task_config.ocr_user_data;
                // The first configured path must exist before anything is sent or a delegate
                // registered, so a missing file ends Config with FileNotFoundException and no
                // client session.
                if (!File.Exists(ocrUserData.path[0].value))
                {
                    logger.Error(logName, ocrUserData.path[0].value + " is not found", false);
                    throw new FileNotFoundException();
                }
                // This file is appended after the recorded paths and carries no password.
                filePathItems.Add(new SocketIDPFilesUserData { path = ocrUserData.path[0].value });
                if (confData.ret_obj.arr_info != null && confData.ret_obj.arr_info.Length != 0)
                {
                    object index = null;
                    if (confData.ret_obj.arr_info[0].TryGetValue(ZALLATRA.PDFProcessing.IDPConstants.index, out index))
                    {
                        // Convert.ToInt32 throws on a value that is not numeric, which ends Config
                        // before the request is sent.
                        fieldIndex = Convert.ToInt32(index);
                    }
                }

                // An r_mode other than FixedPosition or KeyValue leaves readMode at its default
                // and sends no individual field.
                switch (ocrUserData.get_text.r_mode)
                {
                    case SearchMode.FixedPosition:
                        idpConfigData.readMode = SocketIDPReadMode.fixedPosition;
                        SocketFieldModel socketFieldData = null;
                        // An index beyond the array, or no array at all, means a new field is
                        // being added: an empty model is sent and maxLimit drops by the index.
                        // Example: two fields and fieldIndex 2 gives 2 > 1, an empty model and
                        // maxLimit 48.
                        if (ocrUserData.get_text.fields == null ||
                            (fieldIndex > ocrUserData.get_text.fields.Length - 1))
                        {
                            socketFieldData = new SocketFieldModel();
                            idpConfigData.maxLimit = fieldIndex > 0
                                ? (idpConfigData.maxLimit - fieldIndex)
                                : idpConfigData.maxLimit;
                        }
                        else
                        {
                            // For an existing entry its name and value rectangle pre-fill the
                            // model the client shows.
                            var getTextUserDataField = ocrUserData.get_text.fields[fieldIndex];

                            socketFieldData = new SocketFieldModel
                            {
                                name = getTextUserDataField.name,
                                valueRect = getTextUserDataField.v_rect
                            };
                        }
                        idpConfigData.individualIndicateField = socketFieldData;
                        break;
                    case SearchMode.KeyValue:
                        idpConfigData.readMode = SocketIDPReadMode.keyValue;
                        SocketKeyValueModel socketKeyValueData = null;
                        if (ocrUserData.get_text.k_value == null ||
                            (fieldIndex > ocrUserData.get_text.k_value.Length - 1))
                        {
                            socketKeyValueData = new SocketKeyValueModel();
                            idpConfigData.maxLimit = fieldIndex > 0
                                ? (idpConfigData.maxLimit - fieldIndex)
                                : idpConfigData.maxLimit;
                        }
                        else
                        {
                            var getTextUserDataKeyValue = ocrUserData.get_text.k_value[fieldIndex];
                            // The image is loaded only for its height to flip the stored y: y
                            // becomes |height − y|, e.g. height 1000 and y 200 give 800. The
                            // change is written into the stored k_value entry itself. For 0 ≤ y ≤
                            // height the flip undoes itself, which is why the returned valueRect
                            // is flipped again during confirm and once more in
                            // ComputeValueRegionAndGetText at run time.
                            using (Pix image = Pix.LoadFromFile(ocrUserData.path[0].value))
                            {
                                getTextUserDataKeyValue.v_rect.y = Math.Abs(
                                    image.Height - getTextUserDataKeyValue.v_rect.y);
                            }
                            socketKeyValueData = new SocketKeyValueModel
                            {
                                name = getTextUserDataKeyValue.name,
                                keyRect = getTextUserDataKeyValue.k_rect,
                                valueRect = getTextUserDataKeyValue.v_rect
                            };
                        }
                        idpConfigData.individualIndicatekeyVal = socketKeyValueData;
                        break;
                }
            }

            // Assigned after the mode switch so the field-indicate file follows the recorded paths
            // in the list.
            idpConfigData.files = filePathItems;

            var clientController = ZALLATRAClientController.Default;
            // The lambda captures confData, fieldIndex and idpConfigData. It stays registered
            // until it is removed on cancel, confirm, error or abort.
            clientController.AddClientDataDelegate(idpConfigData.delegateId, (dataType, socketData) =>
            {
                switch (socketData.subType)
                {
                    case SocketDataSubType.GetFieldName:
                        // GetFieldName asks the agent to OCR a key rectangle of a given file; the
                        // same message object is filled with keyText and sent back.
                        if (socketData is SocketGetKeyText socketGetKeyTextData)
                        {
                            using (Pix image = Pix.LoadFromFile(socketGetKeyTextData.filePath))
                            {
                                var img = image;
                                // Only the field-indicate subtype runs the image through
                                // GetProcessedImage with the stored get_text settings, so key text
                                // is read from the same processed image that Run would use.
                                if ((confData.sub_type == ZALLATRA.PDFProcessing.IDPSubtypeConstants.fieldIndicate))
                                {
                                    var dataReceived = confData.adtnl_info.task_config.ocr_user_data.get_text;
                                    img = GetProcessedImage(dataReceived, img);
                                }
                                // C# allows a null resource in using, so only a new Pix returned
                                // by GetProcessedImage is disposed here; the loaded original is
                                // disposed by the outer using.
                                using (img != image ? img : null)
                                {
                                    // GetTextFromImage returns null when OCR fails, so the reply
                                    // can carry a null keyText.
                                    socketGetKeyTextData.keyText = GetTextFromImage(img, socketGetKeyTextData.keyRect);
                                }
                                clientController.SendDataToClient(SocketDataType.OCRConfiguration, socketGetKeyTextData,
                                    SocketDataSubType.None);
                            }
                        }
                        break;
                    case SocketDataSubType.OCRConfigOutPut:
                        // This is a direct cast, so a message with this subtype of another type
                        // throws InvalidCastException inside the delegate.
                        var configOutPutData = (SocketIDPConfigConfirmData)socketData;
                        switch (configOutPutData.result)
                        {
                            case IDPConfigResult.cancelled:
                                // A cancel flagged timedOut completes with operationTimeout; any
                                // other cancel completes with userCancelledOperation.
                                var errorCode = configOutPutData.timedOut
                                    ? ErrorCode.operationTimeout
                                    : ErrorCode.userCancelledOperation;
                                rpaCommand.CompleteCommand(errorCode, ErrorConstants.GetErrorMsg(errorCode));
                                clientController.RemoveClientDataDelegate(idpConfigData.delegateId);
                                break;
                            case IDPConfigResult.confirmed:
                                // The confirmed regions are rebuilt into a GetTextUserData. Each
                                // region image is listed for upload as form field "fileN", and its
                                // base64 text is stored in img_cnt_obj under the same unique name.
                                try
                                {
                                    GetTextUserData ocrGetTextData = null;
                                    var uploadFileItems = new List<UploadFileInfo>();
                                    var dict = new Dictionary<string, string>();

                                    switch (configOutPutData.readMode)
                                    {
                                        case SocketIDPReadMode.fixedPosition:
                                            var fieldList = new List<GetTextUserDataField>();
                                            // Numbering is 1-based, so the first field gets form
                                            // field "file1" and the name
                                            // FileUniqueNameForIndex(1).
                                            var index = 1;
                                            foreach (var data in configOutPutData.fields)
                                            {
                                                var imageName = RPAUtils.FileUniqueNameForIndex(index);
                                                fieldList.Add(new GetTextUserDataField
                                                {
                                                    image = imageName,
                                                    name = data.name,
                                                    v_rect = data.valueRect
                                                });
                                                uploadFileItems.Add(new UploadFileInfo()
                                                {
                                                    path = data.valueImgPath,
                                                    fieldName = "file" + index.ToString(),
                                                    name = imageName
                                                });
                                                dict.Add(imageName, RPAUtils.Base64StringFromImage(data.valueImgPath));
                                                index += 1;
                                            }
                                            ocrGetTextData = new GetTextUserData
                                            {
                                                fields = fieldList.ToArray(),
                                                r_mode = SearchMode.FixedPosition
                                            };
                                            // img_cnt_obj is replaced by this session's images,
                                            // dropping any earlier entries.
                                            confData.img_cnt_obj = dict;
                                            break;
                                        case SocketIDPReadMode.keyValue:
                                            var keyValList = new List<GetTextUserDataKeyValue>();
                                            var index_ = 1;
                                            // The confirmed image is OCRed once and the page is
                                            // reused for every key; only RegionOfInterest changes
                                            // between reads.
                                            using (var image = Pix.LoadFromFile(configOutPutData.path))
                                            {
                                                using (var engine = GetTesseractEngine())
                                                {
                                                    using (var page = engine.Process(image))
                                                    {
                                                        foreach (var data in configOutPutData.keyValues)
                                                        {
                                                            // Applies the same |height − y| flip as in the setup
                                                            // branch to the rectangle the client returned,
                                                            // changing it in place before it is stored as
                                                            // v_rect.
                                                            data.valueRect.y = Math.Abs(image.Height - data.valueRect.y);
                                                            var imageName = RPAUtils.FileUniqueNameForIndex(index_);
                                                            var val = new GetTextUserDataKeyValue();
                                                            // When a key-value model was sent and the client
                                                            // asks to keep the server text, key text,
                                                            // occurrence, rectangles and match come from the
                                                            // stored entry at fieldIndex instead of new OCR.
                                                            if ((idpConfigData.individualIndicatekeyVal != null) &&
                                                                data.useTextFromServer)
                                                            {
                                                                var keyValData = confData.adtnl_info.task_config.ocr_user_data
                                                                    .get_text.k_value[fieldIndex];
                                                                val.text = keyValData.text;
                                                                val.key_ocur = keyValData.key_ocur;
                                                                val.b_rect = keyValData.b_rect;
                                                                val.k_rect = keyValData.k_rect;
                                                                val.key_match = keyValData.key_match;
                                                                // Anchors are copied only when non-empty, so an
                                                                // empty stored anchor leaves the new entry's anchor
                                                                // unset.
                                                                if (keyValData.anchor.IsNonNullNonEmpty())
                                                                {
                                                                    val.anchor = keyValData.anchor;
                                                                }

                                                                if (keyValData.anchor_ocur.IsNonNullNonEmpty())
                                                                {
                                                                    val.anchor_ocur = keyValData.anchor_ocur;
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Order matters: the key text is read first, because
                                                                // GetkeyBoundingRect and GetKeyTextOccurrence both
                                                                // move RegionOfInterest. b_rect is computed before
                                                                // the occurrence because GetKeyTextOccurrence uses
                                                                // it to place multi-word candidates.
                                                                page.RegionOfInterest = new Tesseract.Rect(data.keyRect.x,
                                                                    data.keyRect.y, data.keyRect.width, data.keyRect.height);
                                                                // TrimEnd removes the trailing newlines that
                                                                // Tesseract appends to recognized text.
                                                                val.text = page.GetText().TrimEnd('\n');
                                                                val.k_rect = data.keyRect;
                                                                val.b_rect = GetkeyBoundingRect(page, data.keyRect);
                                                                val.key_ocur =
                                                                    GetKeyTextOccurrence(page, image, val.text, data.keyRect,
                                                                        val.b_rect);
                                                            }

                                                            val.image = imageName;
                                                            val.name = data.name;
                                                            val.v_rect = data.valueRect;
                                                            keyValList.Add(val);
                                                            uploadFileItems.Add(new UploadFileInfo()
                                                            {
                                                                path = data.keyImgPath,
                                                                fieldName = "file" + index_.ToString(),
                                                                name = imageName
                                                            });
                                                            dict.Add(imageName, RPAUtils.Base64StringFromImage(data.keyImgPath));
                                                            index_ += 1;
                                                        }
                                                    }
                                                }
                                            }

                                            ocrGetTextData = new GetTextUserData
                                            {
                                                k_value = keyValList.ToArray(),
                                                r_mode = SearchMode.KeyValue
                                            };
                                            confData.img_cnt_obj = dict;
                                            break;
                                    }
                                    // The rebuilt settings point at the confirmed file as a single
                                    // File path.
                                    var ocrUserData = new OcrUserData
                                    {
                                        path = new BrowsePath[]
                                        {
                                            new BrowsePath{type = BrowseType.File, value = configOutPutData.path}
                                        },
                                        get_text = ocrGetTextData
                                    };
                                    // In field-indicate mode the result goes back in
                                    // ret_obj.ret_value, and exec_path is filled only if it was
                                    // unset. Otherwise the whole ocr_user_data is replaced,
                                    // exec_path is set equal to path, and rec_paths is cleared.
                                    if (confData.sub_type == ZALLATRA.PDFProcessing.IDPSubtypeConstants.fieldIndicate)
                                    {
                                        confData.ret_obj.ret_value = new RPAConfig { ocr_user_data = ocrUserData };

                                        if (confData.adtnl_info.task_config.ocr_user_data.exec_path == null)
                                        {
                                            confData.adtnl_info.task_config.ocr_user_data.exec_path = ocrUserData.path;
                                        }
                                    }
                                    else
                                    {
                                        ocrUserData.exec_path = ocrUserData.path;
                                        confData.ocr_user_data = ocrUserData;
                                        confData.rec_paths = null;
                                    }

                                    // The images listed in uploadFileItems go along with the
                                    // updated configuration.
                                    zallatraAutomation.SendBulkConfigData(confData, uploadFileItems);
                                }
                                catch (Exception ex)
                                {
                                    // A failure here ends the configuration as a cancel does: the delegate is removed
                                    // and the command completes with the error.
                                    logger.Exception(logName, ex);
                                    // On failure the delegate is removed before the command
                                    // completes with the error code mapped from the exception,
                                    // ending the session as a cancel does.
                                    clientController.RemoveClientDataDelegate(idpConfigData.delegateId);
                                    rpaCommand.CompleteCommand(ZALLATRACommand.ErrorCodeFor(ex), ex.Message);
                                    break;
                                }
                                if (configOutPutData.timedOut)
                                {
                                    ErrorCode errorCode_ = ErrorCode.operationTimeout;
                                    rpaCommand.CompleteCommand(errorCode_, ErrorConstants.GetErrorMsg(errorCode_));
                                }

                                clientController.RemoveClientDataDelegate(idpConfigData.delegateId);
                                rpaCommand.CompleteCommand(ErrorCode.none, null);
                                break;
                        }
                        break;
                    case SocketDataSubType.OpenFileDialog:
                        // OpenFileDialog shows a file dialog on the agent with the client's filter
                        // and owner window handle, then returns the chosen path in the same
                        // message.
                        if (socketData is OpenFileSocketData openFileData)
                        {
                            openFileData.path = RPAUtils.OpenFileDialogAndGetPath(openFileData.filter, openFileData.windowHandle);
                            clientController.SendDataToClient(SocketDataType.OCRConfiguration, openFileData, SocketDataSubType.OpenFileDialog);
                        }
                        break;
                }
            });
            // The request is sent only after the delegate is registered, so any reply from the
            // client already has a handler.
            clientController.SendDataToClient(SocketDataType.OCRConfiguration, idpConfigData, SocketDataSubType.None);
            return returnstatus;
        }

        /// <summary>
        /// Hides the client, drops the delegate and completes the command with agentExited; it
        /// needs idpConfigData from a prior Config call.
        /// </summary>
        public override void AbortConfigOperation()
        {
            var logName = classname + ".AbortConfigOperation";
            logger.Entry(logName);
            var clientController = ZALLATRAClientController.Default;
            clientController.SendDataToClient(SocketDataType.Hide, null, SocketDataSubType.None);
            clientController.RemoveClientDataDelegate(idpConfigData.delegateId);
            rpaCommand.CompleteCommand(ErrorCode.agentExited, ErrorConstants.GetErrorMsg(ErrorCode.agentExited));
        }

        /// <summary>
        /// Unions the word boxes Tesseract finds inside position. delta_x is the gap between the
        /// first word's X1 and the leftmost X1: words at X1 120 then 100 give left 100, delX 120
        /// and delta_x 20. Any exception is logged and yields null.
        /// </summary>
        private RectWithDelX GetkeyBoundingRect(Page page, Rect position)
        {
            var logName = classname + ".GetkeyBoundingRect";
            logger.Entry(logName);
            try
            {
                int left = int.MaxValue, top = int.MaxValue;
                int right = int.MinValue, bottom = int.MinValue;
                var delX = 0;
                page.RegionOfInterest = new Tesseract.Rect(position.x, position.y, position.width, position.height);
                using (var iter = page.AnalyseLayout())
                {
                    iter.Begin();

                    do
                    {
                        if (iter.TryGetBoundingBox(PageIteratorLevel.Word, out var bounds))
                        {
                            left = Math.Min(left, bounds.X1);
                            top = Math.Min(top, bounds.Y1);
                            right = Math.Max(right, bounds.X1 + bounds.Width);
                            bottom = Math.Max(bottom, bounds.Y1 + bounds.Height);
                            if (delX == 0)
                            {
                                delX = bounds.X1;
                            }
                        }
                    } while (iter.Next(PageIteratorLevel.Word));

                    return new RectWithDelX
                    {
                        x = left,
                        y = top,
                        width = right - left,
                        height = bottom - top,
                        delta_x = Math.Abs(delX - left)
                    };
                }
            }
            catch (Exception e)
            {
                logger.Exception(logName, e);
            }

            return null;
        }

        /// <summary>
        /// Returns the 1-based rank, in reading order over the whole page, of the keyText match
        /// whose word box lies inside keyRect. Earlier matches add one each; if none lies inside,
        /// or an exception occurs, the count so far is returned (1 when nothing matched).
        /// </summary>
        private int GetKeyTextOccurrence(Page page, Pix pix, string keyText, Rect keyRect, Rect bRect)
        {
            var logName = classname + ".GetKeyTextOccurrence";
            logger.Entry(logName);
            var occurrence = 1;

            try
            {
                // The key is split into words so the first word can be found by Tesseract's word
                // iterator.
                var searchTerms = keyText.Replace("\n", " ").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                // The region is reset to the whole image so the search covers every block, not
                // just the last key region set on the page.
                page.RegionOfInterest = new Tesseract.Rect(0, 0, pix.Width, pix.Height);
                using (var iter = page.GetIterator())
                {
                    iter.Begin();
                    do
                    {
                        var lineBreak = iter.GetText(PageIteratorLevel.Block);
                        // Only blocks whose text contains the first key word are walked word by
                        // word; Next(Block, Word) stops at the end of that block.
                        if (lineBreak?.Contains(searchTerms[0]) == true)
                        {
                            do
                            {
                                var text = iter.GetText(PageIteratorLevel.Word);
                                if (text?.Equals(searchTerms[0]) == true &&
                                    iter.TryGetBoundingBox(PageIteratorLevel.Word, out var wordBBox))
                                {
                                    // For multi-word keys, a key-sized region is placed at the
                                    // matched word, moved back by the offset between keyRect and
                                    // the key's bounding box, and OCRed so the whole phrase can be
                                    // compared.
                                    if (searchTerms.Count() > 1)
                                    {
                                        var rect = new Rect();
                                        rect.x = wordBBox.X1 - Math.Abs(keyRect.x - bRect.x);
                                        rect.y = wordBBox.Y1 - Math.Abs(keyRect.y - bRect.y);
                                        rect.width = keyRect.width;
                                        rect.height = keyRect.height;
                                        text = GetTextFromImage(pix, rect)?.Replace("\n", " ");
                                    }
                                    if (text?.Contains(keyText) == true)
                                    {
                                        // The word box must lie strictly inside keyRect on all
                                        // four sides to count as the configured key.
                                        if ((wordBBox.X1 > keyRect.x) && (wordBBox.X2 < (keyRect.x + keyRect.width)) &&
                                            (wordBBox.Y1 > keyRect.y) && (wordBBox.Y2 < (keyRect.y + keyRect.height)))
                                        {
                                            return occurrence;
                                        }

                                        occurrence++;
                                    }
                                }
                            } while (iter.Next(PageIteratorLevel.Block, PageIteratorLevel.Word));
                        }
                    } while (iter.Next(PageIteratorLevel.Block));
                }
            }
            catch (Exception e)
            {
                logger.Exception(logName, e);
            }

            return occurrence;
        }

        /// <summary>
        /// Run needs exec_path, get_text and get_text.scale, so a missing one fails here as an
        /// invalid server contract before any image is loaded.
        /// </summary>
        public override void ValidateRunServerContract()
        {
            logger.Entry(classname + ".ValidateRunServerContract");
            base.ValidateRunServerContract();
            if (userData.exec_path == null || userData.get_text == null || userData.get_text.scale == null)
            {
                throw new InvalidServerContractException("Invalid Server Contract");
            }
        }

        /// <summary>
        /// Loads exec_path[0], preprocesses it, OCRs it once, and fills outputData by r_mode before
        /// registering it with AddOutputVariable. Errors are logged and rethrown.
        /// </summary>
        public override void Run()
        {
            var logName = classname + ".Run";
            logger.Entry(logName);

            try
            {
                var dataReceived = userData.get_text;

                if (!File.Exists(userData.exec_path[0].value))
                {
                    logger.Error(logName, userData.exec_path[0].value + " is not found", false);
                    throw new FileNotFoundException();
                }

                using (Pix image = Pix.LoadFromFile(userData.exec_path[0].value))
                {
                    var img = image;
                    // GetProcessedImage may return the same Pix or a new one; the using below
                    // disposes only a new one.
                    img = GetProcessedImage(dataReceived, image);
                    // scale is parsed as a float; exactly 1 skips every rescale below, and a
                    // non-numeric value throws FormatException.
                    var scale = float.Parse(dataReceived.scale);
                    using (img != image ? img : null)
                    using (var engine = GetTesseractEngine())
                    {
                        using (var imagePage = engine.Process(img))
                        {
                            var textUserData = userData.get_text;
                            Dictionary<string, string> dict = null;
                            switch (textUserData.r_mode)
                            {
                                case SearchMode.EntireText:
                                    outputData = new ExtractTextOutputUserData
                                    {
                                        ocr_extract_text =
                                            imagePage.GetText().TrimEnd('\n')
                                    };
                                    AddOutputVariable(runTaskData);
                                    break;
                                case SearchMode.FixedPosition:
                                    dict = new Dictionary<string, string>();
                                    foreach (var field in textUserData.fields)
                                    {
                                        // The scaled rectangle is written back into the field
                                        // itself, so the stored rect changes in place.
                                        if (scale != 1)
                                        {
                                            field.v_rect = GetScaledRect(field.v_rect, scale) as Rect;
                                        }
                                        imagePage.RegionOfInterest = new Tesseract.Rect(field.v_rect.x,
                                            field.v_rect.y, field.v_rect.width, field.v_rect.height);
                                        // Dictionary.Add throws on a duplicate field name, which
                                        // fails the whole run.
                                        dict.Add(field.name, imagePage.GetText().TrimEnd('\n'));
                                    }

                                    outputData = new ExtractTextOutputUserData
                                    {
                                        o_type = RPAUtils.OutputTypeValue(OutputType.dictionary),
                                        ocr_extract_text = dict
                                    };
                                    AddOutputVariable(runTaskData);
                                    break;
                                case SearchMode.KeyValue:
                                    dict = new Dictionary<string, string>();
                                    foreach (var keyData in textUserData.k_value)
                                    {
                                        if (scale != 1)
                                        {
                                            keyData.b_rect = GetScaledRect(keyData.b_rect, scale) as RectWithDelX;
                                            keyData.v_rect = GetScaledRect(keyData.v_rect, scale) as Rect;
                                            keyData.k_rect = GetScaledRect(keyData.k_rect, scale) as Rect;
                                        }
                                        // Each key is located on the page first; its value is then
                                        // read at the same offset from the key that was
                                        // configured.
                                        var keyRegion =
                                            SearchAndGetKeyTextLocation(imagePage, img, keyData);
                                        var textString = ComputeValueRegionAndGetText(keyData, img, keyRegion);
                                        dict.Add(keyData.name, textString);
                                    }

                                    outputData = new ExtractTextOutputUserData
                                    {
                                        o_type = RPAUtils.OutputTypeValue(OutputType.dictionary),
                                        ocr_extract_text = dict
                                    };
                                    AddOutputVariable(runTaskData);
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Exception(logName, e);
                throw e;
            }
        }

        /// <summary>
        /// A new engine processes the image on each call. A null position reads the whole image,
        /// and any exception is logged and turns into null.
        /// </summary>
        private string GetTextFromImage(Pix image, Rect position)
        {
            var logName = classname + ".GetTextFromImage";
            logger.Entry(logName);

            try
            {
                using (var engine = GetTesseractEngine())
                {
                    using (var imagePage = engine.Process(image))
                    {
                        if (position != null)
                        {
                            imagePage.RegionOfInterest =
                                new Tesseract.Rect(position.x, position.y, position.width, position.height);
                        }

                        return imagePage.GetText().TrimEnd('\n');
                    }
                }
            }
            catch (Exception e)
            {
                logger.Exception(logName, e);
            }

            return null;
        }

        /// <summary>
        /// Finds the key_ocur-th match of keyData.text, counting only after the anchor phrase, if
        /// any, has been seen; it returns the region the key should occupy. It throws
        /// KeyTextNotFoundException when the words run out or any exception occurs.
        /// </summary>
        private Rect SearchAndGetKeyTextLocation(Page page, Pix image, GetTextUserDataKeyValue keyData)
        {
            var logName = classname + ".SearchAndGetKeyTextLocation";
            logger.Entry(logName);

            try
            {
                var occurrence = 1;
                bool anchorFound = false;
                var searchTerms = keyData.text.Replace("\n", " ")
                    .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                int anchorIndex = 0;
                int anchorOccur = 0;
                string[] anchorArray = null;
                // While anchorFound is true, words are used only to match the anchor word by word;
                // key matching starts once the whole anchor is found.
                if (keyData.anchor.IsNonNullNonEmpty())
                {
                    anchorFound = true;
                    anchorArray = keyData.anchor.Replace("\n", " ")
                        .Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                    // anchor_ocur "1" becomes 0 and stops at the first full anchor; "3" becomes 2,
                    // so two complete anchors are skipped. An unparseable value leaves 0.
                    if (int.TryParse(keyData.anchor_ocur, out anchorOccur))
                    {
                        anchorOccur -= 1;
                    }
                }

                using (var iter = page.GetIterator())
                {
                    iter.Begin();
                    do
                    {
                        var text = iter.GetText(PageIteratorLevel.Word);
                        if (anchorFound)
                        {
                            // A word counts if it is the next expected anchor word or the anchor's
                            // first word, which lets a new attempt start.
                            if (text?.Equals(anchorArray[anchorIndex]) == true ||
                                text?.Equals(anchorArray[0]) == true)
                            {
                                // Completing the last anchor word either uses up one skip and
                                // restarts, or ends the anchor phase.
                                if ((anchorIndex == anchorArray.Count() - 1) && text.Equals(anchorArray[anchorIndex]))
                                {
                                    if (anchorOccur > 0)
                                    {
                                        anchorOccur -= 1;
                                        anchorIndex = 0;
                                    }
                                    else
                                    {
                                        anchorFound = false;
                                    }
                                }
                                else
                                {
                                    // Meeting the first anchor word mid-sequence restarts the
                                    // match, and the increment below leaves it at 1, i.e. one word
                                    // matched.
                                    if ((anchorIndex > 0) && text.Equals(anchorArray[0]))
                                    {
                                        anchorIndex = 0;
                                    }

                                    anchorIndex += 1;
                                }
                            }
                            else
                            {
                                // Any other word breaks a partial anchor match.
                                anchorIndex = 0;
                            }
                        }
                        else
                        {
                            if (iter.TryGetBoundingBox(PageIteratorLevel.Word, out var wordBBox))
                            {
                                var rect = new Rect();
                                // The candidate key region is the word's X1 moved back by the gap
                                // between k_rect and b_rect and by delta_x. Example: word X1 200,
                                // k_rect.x 50, b_rect.x 60 and delta_x 10 give x = 200 − 10 − 10 =
                                // 180.
                                rect.x = wordBBox.X1 - Math.Abs(keyData.k_rect.x - keyData.b_rect.x) -
                                         keyData.b_rect.delta_x;
                                rect.y = wordBBox.Y1 - Math.Abs(keyData.k_rect.y - keyData.b_rect.y);
                                // A single-word key compares the word itself, and its rect keeps
                                // width and height 0. Multi-word keys OCR a key-sized region for
                                // comparison.
                                if (searchTerms.Count() > 1)
                                {
                                    rect.width = keyData.k_rect.width;
                                    rect.height = keyData.k_rect.height;
                                    text = GetTextFromImage(image, rect)?.Replace("\n", " ");
                                }
                                if (text.IsNonNullNonEmpty() &&
                                    CheckPattern(keyData.key_match_pattern, keyData.text, text))
                                {
                                    // key_ocur is 1-based: 1 returns the first match that passes
                                    // CheckPattern.
                                    if (occurrence == keyData.key_ocur)
                                    {
                                        return rect;
                                    }

                                    occurrence += 1;
                                }
                            }
                        }

                    } while (iter.Next(PageIteratorLevel.Word));
                }
            }
            catch (Exception e)
            {
                logger.Exception(logName, e);
            }

            throw new KeyTextNotFoundException(keyData.text);
        }

        /// <summary>
        /// Flips v_rect.y in place with |height − y| and moves keyRegion by the configured
        /// value-to-key offset, then OCRs it. Example: key found at x 180, v_rect.x 300, k_rect.x
        /// 50 gives x 430 with the value's size.
        /// </summary>
        private string ComputeValueRegionAndGetText(GetTextUserDataKeyValue keyValue, Pix pix, Rect keyRegion)
        {
            var logName = classname + ".ComputeValueRegionAndGetText";
            logger.Entry(logName);

            keyValue.v_rect.y = Math.Abs(pix.Height - keyValue.v_rect.y);
            keyRegion.x = keyRegion.x + keyValue.v_rect.x - keyValue.k_rect.x;
            keyRegion.y = keyRegion.y + keyValue.v_rect.y - keyValue.k_rect.y;
            keyRegion.width = keyValue.v_rect.width;
            keyRegion.height = keyValue.v_rect.height;

            return GetTextFromImage(pix, keyRegion);
        }
    }
}
