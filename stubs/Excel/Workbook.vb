' Stand-in for Microsoft Excel's interop assembly: one open workbook, a ClosedXML workbook in memory.
' Save and SaveAs write .xlsx/.xlsm through ClosedXML (encrypted when SaveAs has a password to open),
' xlCSV as comma-separated text of the active sheet and xlExcel8 (.xls) through NPOI (Files.vb).
Imports System.IO
Imports System.Runtime.InteropServices
Imports System.Text
Imports ClosedXML.Excel

Namespace Global.Microsoft.Office.Interop.Excel

    <ClassInterface(ClassInterfaceType.None)>
    Public Class WorkbookClass
        Implements Workbook

        Private Shared ReadOnly ClosedXmlExtensions As String() = {".xlsx", ".xlsm", ".xltx", ".xltm"}

        Private ReadOnly _application As ApplicationClass
        Private ReadOnly _xl As XLWorkbook
        Private ReadOnly _sheets As SheetsClass
        Private _name As String
        Private _path As String
        Private _readOnly As Boolean

        Friend ReadOnly Window As New WindowClass()

        ' The password to open it was read or last saved with; its .xlsx/.xlsm saves stay encrypted.
        Friend Property Password As String = ""

        Friend Sub New(application As ApplicationClass, xl As XLWorkbook, name As String, path As String, isReadOnly As Boolean)
            _application = application
            _xl = xl
            _name = name
            _path = path
            _readOnly = isReadOnly
            _sheets = New SheetsClass(Me, xl)
        End Sub

        Friend ReadOnly Property Application As ApplicationClass
            Get
                Return _application
            End Get
        End Property

        Friend ReadOnly Property Sheets As SheetsClass
            Get
                Return _sheets
            End Get
        End Property

        Public ReadOnly Property Worksheets As Sheets Implements Workbook.Worksheets
            Get
                Return _sheets
            End Get
        End Property

        Public ReadOnly Property ActiveSheet As Object Implements Workbook.ActiveSheet
            Get
                Return _sheets.Active
            End Get
        End Property

        Public Property Author As String Implements Workbook.Author
            Get
                Return _xl.Properties.Author
            End Get
            Set(value As String)
                _xl.Properties.Author = value
            End Set
        End Property

        Public ReadOnly Property Name As String Implements Workbook.Name
            Get
                Return _name
            End Get
        End Property

        ' The folder of the saved file; "" for a workbook never saved.
        Public ReadOnly Property Path As String Implements Workbook.Path
            Get
                Return _path
            End Get
        End Property

        Public ReadOnly Property [ReadOnly] As Boolean Implements Workbook.ReadOnly
            Get
                Return _readOnly
            End Get
        End Property

        ' Without SaveChanges the workbook closes unsaved, as Excel does when alerts are off.
        Public Sub Close(<[Optional]> SaveChanges As Object, <[Optional]> Filename As Object, <[Optional]> RouteWorkbook As Object) Implements Workbook.Close
            If Not IsMissing(SaveChanges) AndAlso Convert.ToBoolean(SaveChanges) Then
                If IsMissing(Filename) Then
                    Save()
                Else
                    SaveTo(Filename, Type.Missing)
                End If
            End If
            _xl.Dispose()
            _application.OpenWorkbooks.Remove(Me)
        End Sub

        ' A workbook never saved goes, as in Excel, to the Documents folder under its own name.
        Public Sub Save() Implements Workbook.Save
            If _readOnly Then
                Throw MethodFailed("'" & _name & "' is read-only. To save a copy, use Save As with a new name.")
            End If
            If _path = "" Then
                SaveTo(System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), _name), Type.Missing)
            Else
                SaveTo(System.IO.Path.Combine(_path, _name), Type.Missing)
            End If
        End Sub

        ' As in Excel, a file name without an extension gets the extension of its format.
        Public Sub SaveAs(<[Optional]> Filename As Object, <[Optional]> FileFormat As Object, <[Optional]> Password As Object,
                          <[Optional]> WriteResPassword As Object, <[Optional]> ReadOnlyRecommended As Object,
                          <[Optional]> CreateBackup As Object,
                          Optional AccessMode As XlSaveAsAccessMode = XlSaveAsAccessMode.xlNoChange,
                          Optional ConflictResolution As Object = Nothing, Optional AddToMru As Object = Nothing,
                          Optional TextCodepage As Object = Nothing, Optional TextVisualLayout As Object = Nothing,
                          Optional Local As Object = Nothing) Implements Workbook.SaveAs
            If Not IsMissing(Password) Then
                Me.Password = Convert.ToString(Password)
            End If
            SaveTo(Filename, FileFormat)
        End Sub

        Private Sub SaveTo(Filename As Object, FileFormat As Object)
            Dim target As String = If(IsMissing(Filename), System.IO.Path.Combine(_path, _name), Convert.ToString(Filename))
            target = System.IO.Path.GetFullPath(target)
            Dim format As XlFileFormat
            If IsMissing(FileFormat) Then
                format = FormatOfExtension(System.IO.Path.GetExtension(target))
            Else
                format = CType(Convert.ToInt32(FileFormat), XlFileFormat)
            End If
            If System.IO.Path.GetExtension(target) = "" Then
                target &= ExtensionOfFormat(format)
            End If
            Select Case format
                Case XlFileFormat.xlOpenXMLWorkbook, XlFileFormat.xlOpenXMLWorkbookMacroEnabled
                    Try
                        If Password <> "" Then
                            Using package As New MemoryStream()
                                _xl.SaveAs(package)
                                FileFormats.Encrypt(package.ToArray(), target, Password)
                            End Using
                        ElseIf ClosedXmlExtensions.Contains(System.IO.Path.GetExtension(target).ToLowerInvariant()) Then
                            _xl.SaveAs(target)
                        Else
                            ' Excel keeps any other extension it is given; ClosedXML names only its own.
                            Using stream As New FileStream(target, FileMode.Create, FileAccess.Write)
                                _xl.SaveAs(stream)
                            End Using
                        End If
                    Catch e As Exception When TypeOf e Is ArgumentException OrElse TypeOf e Is InvalidOperationException
                        Throw MethodFailed("Excel cannot save '" & target & "': " & e.Message)
                    End Try
                Case XlFileFormat.xlCSV
                    WriteCsv(target)
                Case Else
                    FileFormats.SaveXls(_xl, target)
            End Select
            _name = System.IO.Path.GetFileName(target)
            _path = System.IO.Path.GetDirectoryName(target)
            _readOnly = False
        End Sub

        ' Removes the workbook's structure protection; a wrong password fails as in Excel.
        Public Sub Unprotect(<[Optional]> Password As Object) Implements Workbook.Unprotect
            Dim protectable As IXLProtectable = _xl
            If Not protectable.IsProtected Then
                Return
            End If
            Try
                If IsMissing(Password) Then
                    protectable.Unprotect()
                Else
                    protectable.Unprotect(Convert.ToString(Password))
                End If
            Catch e As ArgumentException
                Throw MethodFailed("The password you supplied is not correct.")
            End Try
        End Sub

        Private Shared Function FormatOfExtension(extension As String) As XlFileFormat
            Select Case extension.ToLowerInvariant()
                Case ".xlsm"
                    Return XlFileFormat.xlOpenXMLWorkbookMacroEnabled
                Case ".csv"
                    Return XlFileFormat.xlCSV
                Case ".xls"
                    Return XlFileFormat.xlExcel8
                Case Else
                    Return XlFileFormat.xlOpenXMLWorkbook
            End Select
        End Function

        Private Shared Function ExtensionOfFormat(format As XlFileFormat) As String
            Select Case format
                Case XlFileFormat.xlOpenXMLWorkbookMacroEnabled
                    Return ".xlsm"
                Case XlFileFormat.xlCSV
                    Return ".csv"
                Case XlFileFormat.xlExcel8
                    Return ".xls"
                Case Else
                    Return ".xlsx"
            End Select
        End Function

        ' xlCSV: the active sheet's used range as displayed, comma-separated, one line a row.
        Private Sub WriteCsv(target As String)
            Dim sheet As IXLWorksheet = _sheets.Active.XL
            Dim text As New StringBuilder()
            Dim used As IXLRange = sheet.RangeUsed()
            If used IsNot Nothing Then
                For row As Integer = used.FirstRow().RowNumber() To used.LastRow().RowNumber()
                    Dim fields As New List(Of String)
                    For column As Integer = used.FirstColumn().ColumnNumber() To used.LastColumn().ColumnNumber()
                        fields.Add(CsvField(sheet.Cell(row, column).GetFormattedString()))
                    Next
                    text.Append(String.Join(",", fields)).Append(vbCrLf)
                Next
            End If
            File.WriteAllText(target, text.ToString())
        End Sub

        Private Shared Function CsvField(value As String) As String
            If value.IndexOfAny({","c, """"c, ControlChars.Cr, ControlChars.Lf}) >= 0 Then
                Return """" & value.Replace("""", """""") & """"
            End If
            Return value
        End Function
    End Class

End Namespace
