' Stand-in for Microsoft Excel's interop assembly: a workbook's worksheets in tab order (Sheets) and
' one worksheet (Worksheet), over ClosedXML. Cell ranges (Cells, Rows, Columns, Range), tables and
' the protection settings are not yet served.
Imports System.Runtime.InteropServices
Imports ClosedXML.Excel

Namespace Global.Microsoft.Office.Interop.Excel

    <ClassInterface(ClassInterfaceType.None)>
    Public Class SheetsClass
        Implements Sheets

        ' xlWorksheet, the only sheet type Add makes.
        Private Const xlWorksheet As Integer = -4167

        Private ReadOnly _workbook As WorkbookClass
        Private ReadOnly _xl As XLWorkbook
        Private ReadOnly _sheets As New List(Of WorksheetClass)

        Friend Sub New(workbook As WorkbookClass, xl As XLWorkbook)
            _workbook = workbook
            _xl = xl
            For Each sheet In xl.Worksheets.OrderBy(Function(s) s.Position)
                _sheets.Add(New WorksheetClass(workbook, sheet))
            Next
            Active = If(_sheets.FirstOrDefault(Function(s) s.XL.TabActive), _sheets.FirstOrDefault())
        End Sub

        Friend Property Active As WorksheetClass

        ' An index is a 1-based position or a sheet name (any case); anything else is not found.
        Public ReadOnly Property _Default(Index As Object) As Object Implements Sheets._Default
            Get
                If TypeOf Index Is String Then
                    Dim name As String = CStr(Index)
                    Dim found = _sheets.FirstOrDefault(Function(s) String.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase))
                    If found Is Nothing Then
                        Throw NotFound(Index)
                    End If
                    Return found
                End If
                If Index IsNot Nothing AndAlso (TypeOf Index Is Integer OrElse TypeOf Index Is Short OrElse
                    TypeOf Index Is Long OrElse TypeOf Index Is Double OrElse TypeOf Index Is Single OrElse TypeOf Index Is Decimal) Then
                    Dim position As Integer = Convert.ToInt32(Index)
                    If position < 1 OrElse position > _sheets.Count Then
                        Throw NotFound(Index)
                    End If
                    Return _sheets(position - 1)
                End If
                Throw NotFound(Index)
            End Get
        End Property

        Public ReadOnly Property Count As Integer Implements Sheets.Count
            Get
                Return _sheets.Count
            End Get
        End Property

        Public Function GetEnumerator() As IEnumerator Implements IEnumerable.GetEnumerator
            Return _sheets.ToArray().GetEnumerator()
        End Function

        ' New sheets go before Before, after After, or else before the active sheet, and the last one
        ' added becomes the active sheet.
        Public Function Add(<[Optional]> Before As Object, <[Optional]> After As Object, <[Optional]> Count As Object,
                            <[Optional]> Type As Object) As Object Implements Sheets.Add
            If Not IsMissing(Type) AndAlso Convert.ToInt32(Type) <> xlWorksheet Then
                Throw New NotImplementedException("[excel]")
            End If
            Dim number As Integer = If(IsMissing(Count), 1, Convert.ToInt32(Count))
            Dim index As Integer
            If Not IsMissing(Before) Then
                index = _sheets.IndexOf(DirectCast(Before, WorksheetClass))
            ElseIf Not IsMissing(After) Then
                index = _sheets.IndexOf(DirectCast(After, WorksheetClass)) + 1
            Else
                index = _sheets.IndexOf(Active)
            End If
            Dim added As WorksheetClass = Nothing
            For i As Integer = 1 To number
                Dim sheet As IXLWorksheet = _xl.Worksheets.Add(NextSheetName(), index + 1)
                added = New WorksheetClass(_workbook, sheet)
                _sheets.Insert(index, added)
                index += 1
            Next
            Activate(added)
            Return added
        End Function

        ' SheetN, one past the highest N among the sheets named so.
        Private Function NextSheetName() As String
            Dim highest As Integer = 0
            For Each sheet In _sheets
                Dim n As Integer
                If sheet.Name.StartsWith("Sheet", StringComparison.OrdinalIgnoreCase) AndAlso
                    Integer.TryParse(sheet.Name.Substring(5), n) AndAlso n > highest Then
                    highest = n
                End If
            Next
            Return "Sheet" & (highest + 1)
        End Function

        ' Activating a sheet also makes its workbook the active one; SheetActivate is raised when the
        ' active sheet changes.
        Friend Sub Activate(sheet As WorksheetClass)
            _workbook.Application.ActiveWorkbook = _workbook
            If Active Is sheet Then
                Return
            End If
            Active = sheet
            For Each other In _sheets
                other.XL.SetTabActive(other Is sheet)
                other.XL.SetTabSelected(other Is sheet)
            Next
            _workbook.Application.OnSheetActivate(sheet)
        End Sub

        ' The last sheet can't be deleted; deleting the active sheet activates the next one, or the
        ' previous one when it was the last.
        Friend Sub Delete(sheet As WorksheetClass)
            If _sheets.Count = 1 Then
                Throw MethodFailed("A workbook must contain at least one visible worksheet.")
            End If
            Dim index As Integer = _sheets.IndexOf(sheet)
            sheet.XL.Delete()
            _sheets.RemoveAt(index)
            If Active Is sheet Then
                Active = Nothing
                Activate(_sheets(Math.Min(index, _sheets.Count - 1)))
            End If
        End Sub
    End Class

    <ClassInterface(ClassInterfaceType.None)>
    Public Class WorksheetClass
        Implements Worksheet

        Private ReadOnly _workbook As WorkbookClass
        Private ReadOnly _sheet As IXLWorksheet

        Friend Sub New(workbook As WorkbookClass, sheet As IXLWorksheet)
            _workbook = workbook
            _sheet = sheet
        End Sub

        Friend ReadOnly Property XL As IXLWorksheet
            Get
                Return _sheet
            End Get
        End Property

        Public Property Name As String Implements Worksheet.Name
            Get
                Return _sheet.Name
            End Get
            Set(value As String)
                Try
                    _sheet.Name = value
                Catch e As ArgumentException
                    Throw MethodFailed("Excel cannot name the sheet '" & value & "': " & e.Message)
                End Try
            End Set
        End Property

        ' Setting it to False removes the sheet's filter; Excel does not allow setting it to True.
        Public Property AutoFilterMode As Boolean Implements Worksheet.AutoFilterMode
            Get
                Return _sheet.AutoFilter.IsEnabled
            End Get
            Set(value As Boolean)
                If value Then
                    Throw MethodFailed("Unable to set the AutoFilterMode property of the Worksheet class.")
                End If
                If _sheet.AutoFilter.IsEnabled Then
                    _sheet.AutoFilter.Clear()
                End If
            End Set
        End Property

        Public ReadOnly Property Cells As Range Implements Worksheet.Cells
            Get
                Throw New NotImplementedException("[excel]")
            End Get
        End Property

        Public ReadOnly Property Columns As Range Implements Worksheet.Columns
            Get
                Throw New NotImplementedException("[excel]")
            End Get
        End Property

        Public ReadOnly Property Rows As Range Implements Worksheet.Rows
            Get
                Throw New NotImplementedException("[excel]")
            End Get
        End Property

        Public ReadOnly Property Range(Cell1 As Object, <[Optional]> Cell2 As Object) As Range Implements Worksheet.Range
            Get
                Throw New NotImplementedException("[excel]")
            End Get
        End Property

        Public ReadOnly Property ListObjects As ListObjects Implements Worksheet.ListObjects
            Get
                Throw New NotImplementedException("[excel]")
            End Get
        End Property

        Public ReadOnly Property ProtectContents As Boolean Implements Worksheet.ProtectContents
            Get
                Return _sheet.Protection.IsProtected
            End Get
        End Property

        Public ReadOnly Property Protection As Protection Implements Worksheet.Protection
            Get
                Throw New NotImplementedException("[excel]")
            End Get
        End Property

        Public Sub Activate() Implements Worksheet.Activate
            _workbook.Sheets.Activate(Me)
        End Sub

        Public Sub Delete() Implements Worksheet.Delete
            _workbook.Sheets.Delete(Me)
        End Sub

        ' A wrong password fails as in Excel; an unprotected sheet is left as it is.
        Public Sub Unprotect(<[Optional]> Password As Object) Implements Worksheet.Unprotect
            If Not _sheet.Protection.IsProtected Then
                Return
            End If
            Try
                If IsMissing(Password) Then
                    _sheet.Unprotect()
                Else
                    _sheet.Unprotect(Convert.ToString(Password))
                End If
            Catch e As ArgumentException
                Throw MethodFailed("The password you supplied is not correct.")
            End Try
        End Sub
    End Class

End Namespace
