' Stand-in for Microsoft Excel's interop assembly: the workbooks of an ApplicationClass, held in
' memory as ClosedXML workbooks. Open reads .xlsx/.xlsm/.xltx/.xltm files, encrypted ones with their
' password, .xls and .csv (Files.vb).
Imports System.IO
Imports System.Runtime.InteropServices
Imports ClosedXML.Excel

Namespace Global.Microsoft.Office.Interop.Excel

    ' HRESULTs Excel's automation errors carry.
    Friend Module ExcelErrors
        ' 0x800A03EC, the error Excel raises for a failed method or property call.
        Friend Const ExcelMethodFailed As Integer = &H800A03EC
        ' 0x8002000B DISP_E_BADINDEX, raised for an item a collection does not hold.
        Friend Const BadIndex As Integer = &H8002000B

        Friend Function IsMissing(value As Object) As Boolean
            Return value Is Nothing OrElse TypeOf value Is System.Reflection.Missing
        End Function

        Friend Function MethodFailed(message As String) As COMException
            Return New COMException(message, ExcelMethodFailed)
        End Function

        Friend Function NotFound(index As Object) As COMException
            Return New COMException("Invalid index: " & Convert.ToString(index), BadIndex)
        End Function
    End Module

    <ClassInterface(ClassInterfaceType.None)>
    Public Class WorkbooksClass
        Implements Workbooks

        Private ReadOnly _application As ApplicationClass
        Private ReadOnly _workbooks As New List(Of WorkbookClass)
        Private _newBookCount As Integer

        Friend Sub New(application As ApplicationClass)
            _application = application
        End Sub

        ' A new workbook is named Book1, Book2, ... and has one sheet, Sheet1.
        Public Function Add() As Workbook Implements Workbooks.Add
            Dim xl As New XLWorkbook()
            xl.Worksheets.Add("Sheet1")
            _newBookCount += 1
            Return Register(New WorkbookClass(_application, xl, "Book" & _newBookCount, "", False))
        End Function

        Public Function Open(Filename As String, <[Optional]> UpdateLinks As Object, <[Optional]> [ReadOnly] As Object,
                             <[Optional]> Format As Object, <[Optional]> Password As Object,
                             <[Optional]> WriteResPassword As Object, <[Optional]> IgnoreReadOnlyRecommended As Object,
                             <[Optional]> Origin As Object, <[Optional]> Delimiter As Object, <[Optional]> Editable As Object,
                             <[Optional]> Notify As Object, <[Optional]> Converter As Object, <[Optional]> AddToMru As Object,
                             <[Optional]> Local As Object, <[Optional]> CorruptLoad As Object) As Workbook Implements Workbooks.Open
            Dim fullName As String = System.IO.Path.GetFullPath(Filename)
            If Not File.Exists(fullName) Then
                Throw MethodFailed("Sorry, we couldn't find " & Filename & ".")
            End If
            Dim xl As XLWorkbook
            Dim openPassword As String = ""
            Try
                ' Excel ignores a password for a file that is not encrypted.
                If FileFormats.IsCompoundFile(fullName) Then
                    Dim given As String = If(IsMissing(Password), "", Convert.ToString(Password))
                    Dim package As Byte() = FileFormats.Decrypt(fullName, given)
                    xl = If(package Is Nothing, FileFormats.OpenXls(fullName), New XLWorkbook(New MemoryStream(package)))
                    openPassword = If(package Is Nothing, "", given)
                ElseIf System.IO.Path.GetExtension(fullName).ToLowerInvariant() = ".csv" Then
                    xl = FileFormats.OpenCsv(fullName)
                Else
                    xl = New XLWorkbook(New MemoryStream(File.ReadAllBytes(fullName)))
                End If
            Catch e As COMException
                Throw
            Catch e As Exception
                Throw MethodFailed("Excel cannot open the file '" & System.IO.Path.GetFileName(fullName) & "': " & e.Message)
            End Try
            Dim isReadOnly As Boolean = Not IsMissing([ReadOnly]) AndAlso Convert.ToBoolean([ReadOnly])
            Dim opened As New WorkbookClass(_application, xl, System.IO.Path.GetFileName(fullName),
                                            System.IO.Path.GetDirectoryName(fullName), isReadOnly) With {.Password = openPassword}
            Return Register(opened)
        End Function

        Private Function Register(workbook As WorkbookClass) As WorkbookClass
            _workbooks.Add(workbook)
            _application.ActiveWorkbook = workbook
            Return workbook
        End Function

        Friend Sub Remove(workbook As WorkbookClass)
            _workbooks.Remove(workbook)
            If _application.ActiveWorkbook Is workbook Then
                _application.ActiveWorkbook = If(_workbooks.Count > 0, _workbooks(_workbooks.Count - 1), Nothing)
            End If
        End Sub

        Friend Sub CloseAll()
            For Each workbook In _workbooks.ToArray()
                workbook.Close(False, Type.Missing, Type.Missing)
            Next
        End Sub
    End Class

End Namespace
