/*
 * Maps the short task type strings used to name automation steps to the namespace-qualified .NET
 * class names of the task types that perform them, covering desktop, web, Excel, file, PDF, OCR
 * and AI tasks. The table is a static dictionary built once when the class is first used, and
 * ClassNameForType is the only way to read it. Where a web, PDF or OCR task shares its short class
 * name with another task, the entry spells out the full namespace so that each key resolves to its
 * own type.
 */
using ZALLATRA.Ocr.Tasks;
using ZALLATRA.PDFProcessing;
using ZALLATRA.WebAutomation;
using System.Collections.Generic;

namespace ZALLATRA
{
    class TaskClassMap
    {
        /// <summary>
        /// Keys use the default case-sensitive string comparer, so "openApp" matches but "OpenApp"
        /// does not; note that "MouseMoveToTextOCR" is the only key starting with a capital letter.
        /// Values come from Type.FullName, which gives the namespace-qualified name with no
        /// assembly part, for example "ZALLATRA.WebAutomation.Click" for the "webClick" key.
        /// Because the table is built with a collection initializer, a repeated key would throw
        /// when the class is first touched.
        /// </summary>
        static Dictionary<string, string> map = new Dictionary<string, string>()
        {
            {"openApp", typeof(OpenApplication).FullName },
            {"setText", typeof(SetText).FullName },
            {"onClick", typeof(Click).FullName },
            {"getText", typeof(GetText).FullName },
            {"setCheckbox", typeof(SetCheckBox).FullName },
            {"getCheckboxState", typeof(GetCheckBoxState).FullName },
            {"getRadioButtonState", typeof(GetRadioButtonState).FullName },
            {"selectItem", typeof(SelectItem).FullName },
            {"selectRadioButton", typeof(SelectRadioButton).FullName },
            {"hotKeys", typeof(SendHotKeys).FullName },
            {"saveFile", typeof(SaveFile).FullName },
            {"openFile", typeof(OpenFile).FullName },
            {"getSelectedRadioButton", typeof(GetSelectedRadioButton).FullName },
            {"selectDate", typeof(SelectDate).FullName },
            {"getDate", typeof(GetDate).FullName },
            {"typeInto", typeof(TypeInto).FullName },
            {"checkExists", typeof(CheckIfElementExists).FullName },
            {"closeApp", typeof(CloseApplication).FullName },
            {"winHover", typeof(Hover).FullName },

            // Web Automation Related
            {"openURL", typeof(OpenURL).FullName },
            {"webSetText", typeof(ZALLATRA.WebAutomation.SetText).FullName },
            {"webGetText", typeof(ZALLATRA.WebAutomation.GetText).FullName },
            {"webClick", typeof(ZALLATRA.WebAutomation.Click).FullName },
            {"webScroll", typeof(ZALLATRA.WebAutomation.Scroll).FullName },
            {"webSendHotKeys", typeof(ZALLATRA.WebAutomation.SendKeysOnWeb).FullName },
            {"closeBrowser", typeof(CloseBrowser).FullName },
            {"webSwitchTo", typeof(SwitchTo).FullName },
            {"webSetCheckbox", typeof(ZALLATRA.WebAutomation.SetCheckbox).FullName },
            {"webSetRadioButton", typeof(ZALLATRA.WebAutomation.SetRadioButton).FullName },
            {"webGetCheckboxState", typeof(ZALLATRA.WebAutomation.GetCheckboxState).FullName },
            {"goBack", typeof(GoBack).FullName },
            {"goForward", typeof(GoForward).FullName },
            {"refresh", typeof(Refresh).FullName },
            {"webSelectItem", typeof(ZALLATRA.WebAutomation.SelectItem).FullName },
            {"hover", typeof(ZALLATRA.WebAutomation.Hover).FullName },
            {"webTypeInto", typeof(ZALLATRA.WebAutomation.TypeInto).FullName },
            {"webCheckExists", typeof(ZALLATRA.WebAutomation.CheckIfElementExists).FullName },
            {"webExtractTabularData", typeof(ZALLATRA.WebAutomation.ExtractTableData).FullName },
            {"webGetElementSelector", typeof(ZALLATRA.WebAutomation.GetElementInWeb).FullName },

            // Excel Automation Related
            {"openExcel", typeof(OpenExcel).FullName},
            {"saveExcel", typeof(SaveExcel).FullName},
            {"readExcel", typeof(ReadExcel).FullName},
            {"writeExcel", typeof(WriteExcel).FullName},
            {"deleteExcel", typeof(DeleteExcel).FullName},
            {"switchSheet", typeof(SwitchSheet).FullName},
            {"addWorksheet", typeof(AddWorksheet).FullName},
            {"closeExcel", typeof(CloseExcel).FullName},
            {"getAllWorksheets", typeof(GetAllWorksheets).FullName},
            {"firstFreeRowColumn", typeof(FirstFreeRowColumn).FullName},
            {"runMacro", typeof(RunMacro).FullName},
            {"filterExcel", typeof(FilterExcel).FullName},
            {"addRowColumn", typeof(AddRowColumn).FullName},
            {"findReplaceExcel", typeof(FindReplace).FullName},
            {"formatExcel", typeof(FormatData).FullName},
            {"autoFill", typeof(AutoFillRange).FullName},

            // Files Automation
            {"getFileFolder", typeof(GetFiles).FullName},
            {"filesCreateFolder", typeof(CreateFolder).FullName},
            {"filesCopyMove", typeof(CopyAndMove).FullName},
            {"filesCheckExists", typeof(FileFolderExists).FullName},
            {"filesDelete", typeof(DeleteFilesFolders).FullName},
            {"filesRename", typeof(RenameFileFolder).FullName},
            {"filesZip", typeof(Zip).FullName},
            {"filesUnzip", typeof(Unzip).FullName},
            {"browse", typeof(Browse).FullName},

            // PDF Processing
            {"checkExistsPDF", typeof(ZALLATRA.PDFProcessing.TextExists).FullName},
            {"extractTextPDF", typeof(ExtractText).FullName},

            // OCR
            {"checkExistsOCR", typeof(ZALLATRA.Ocr.Tasks.TextExists).FullName },
            {"extractTextOCR", typeof(ZALLATRA.Ocr.Tasks.GetText).FullName },
            {"MouseMoveToTextOCR", typeof(MoveMouseToText).FullName },

            // AI
            {"extractTextAI", typeof(ZALLATRA.AI.ExtractTextAI).FullName },
        };

        /// <summary>
        /// Returns the mapped class name, or null when the key is not in the table, so callers must
        /// handle null for unknown task types.
        /// </summary>
        public static string ClassNameForType(string type)
        {
            // A null type is not turned into a null result: Dictionary.TryGetValue throws
            // ArgumentNullException for a null key.
            if (map.TryGetValue(type, out var className))
            {
                return className;
            }
            return null;
        }
    }
}
