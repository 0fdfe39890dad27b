' Stand-in for Microsoft Excel's interop assembly: a workbook's worksheets in tab order (Sheets) and
' one worksheet (Worksheet), over ClosedXML, with its cell ranges (Range.vb), tables (ListObjects),
' protection settings and the AutoFilter of its ranges, which hides the rows that fail a criterion.
Imports System.Globalization
Imports System.Runtime.InteropServices
Imports System.Text.RegularExpressions
Imports ClosedXML.Excel

Namespace Global.Microsoft.Office.Interop.Excel

    <ClassInterface(ClassInterfaceType.None)>
    Public Class SheetsClass
        Implements Sheets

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
        ' added becomes the active sheet; a workbook whose structure is protected takes none.
        Public Function Add(<[Optional]> Before As Object, <[Optional]> After As Object, <[Optional]> Count As Object) As Object Implements Sheets.Add
            If _xl.IsProtected AndAlso _xl.LockStructure Then
                Throw MethodFailed("Unable to get the Add property of the Sheets class")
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
                ShowAll()
            End Set
        End Property

        Public ReadOnly Property Cells As Range Implements Worksheet.Cells
            Get
                Return New RangeClass(Me, 1, 1, RangeClass.MaxRow, RangeClass.MaxColumn)
            End Get
        End Property

        Public ReadOnly Property Columns As Range Implements Worksheet.Columns
            Get
                Return New RangeClass(Me, 1, 1, RangeClass.MaxRow, RangeClass.MaxColumn, RangeKind.Columns)
            End Get
        End Property

        Public ReadOnly Property Rows As Range Implements Worksheet.Rows
            Get
                Return New RangeClass(Me, 1, 1, RangeClass.MaxRow, RangeClass.MaxColumn, RangeKind.Rows)
            End Get
        End Property

        ' Cell1 and Cell2 are A1 references or ranges; with both, the block that spans them.
        Public ReadOnly Property Range(Cell1 As Object, <[Optional]> Cell2 As Object) As Range Implements Worksheet.Range
            Get
                Dim first As RangeClass = Reference(Cell1)
                If IsMissing(Cell2) Then
                    Return first
                End If
                Return RangeClass.Span(first, Reference(Cell2))
            End Get
        End Property

        Private Function Reference(cell As Object) As RangeClass
            If TypeOf cell Is RangeClass Then
                Return DirectCast(cell, RangeClass)
            End If
            Return RangeClass.Parse(Me, Convert.ToString(cell))
        End Function

        Public ReadOnly Property ListObjects As ListObjects Implements Worksheet.ListObjects
            Get
                Return New ListObjectsClass(Me)
            End Get
        End Property

        Public ReadOnly Property ProtectContents As Boolean Implements Worksheet.ProtectContents
            Get
                Return _sheet.Protection.IsProtected
            End Get
        End Property

        Public ReadOnly Property Protection As Protection Implements Worksheet.Protection
            Get
                Return New ProtectionClass(_sheet.Protection)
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

        ' The filtered block (header row first) and the criteria of its fields.
        Private _filterRange As RangeClass
        Private ReadOnly _criteria As New Dictionary(Of Integer, Func(Of IXLCell, List(Of IXLCell), Boolean))

        ' Sets (or with no criterion clears) the criterion of one field, then hides the data rows that
        ' fail any criterion and shows the others.
        Friend Sub Filter(range As RangeClass, field As Integer, criteria1 As Object, [operator] As XlAutoFilterOperator, criteria2 As Object)
            If _filterRange Is Nothing OrElse _filterRange.Address <> range.Address Then
                ShowAll()
                _filterRange = range
                If Not _sheet.Tables.Any(Function(t) t.RangeAddress.FirstAddress.RowNumber = range.Row1 AndAlso t.RangeAddress.FirstAddress.ColumnNumber = range.Column1) Then
                    _sheet.Range(range.Row1, range.Column1, range.Row2, range.Column2).SetAutoFilter()
                End If
            End If
            If field = 0 Then
                Return
            End If
            If IsMissing(criteria1) Then
                _criteria.Remove(field)
            Else
                _criteria(field) = Criterion(criteria1, [operator], criteria2)
            End If
            Dim column As Integer = range.Column1 + field - 1
            For r As Integer = range.Row1 + 1 To range.Row2
                Dim row As Integer = r
                Dim shown As Boolean = _criteria.All(Function(c) c.Value(_sheet.Cell(row, range.Column1 + c.Key - 1),
                    Enumerable.Range(range.Row1 + 1, range.Row2 - range.Row1).Select(Function(x) _sheet.Cell(x, range.Column1 + c.Key - 1)).ToList()))
                If shown Then _sheet.Row(r).Unhide() Else _sheet.Row(r).Hide()
            Next
        End Sub

        ' Shows every row of the filtered block and drops its criteria.
        Friend Sub ShowAll()
            If _filterRange IsNot Nothing Then
                _sheet.Rows(_filterRange.Row1, _filterRange.Row2).Unhide()
            End If
            _criteria.Clear()
            _filterRange = Nothing
        End Sub

        Private Shared Function Criterion(criteria1 As Object, [operator] As XlAutoFilterOperator, criteria2 As Object) As Func(Of IXLCell, List(Of IXLCell), Boolean)
            Select Case [operator]
                Case XlAutoFilterOperator.xlFilterValues
                    Dim values = DirectCast(criteria1, IEnumerable).Cast(Of Object)().Select(Function(v) Convert.ToString(v)).ToList()
                    Return Function(cell, all) values.Any(Function(v) String.Equals(v, cell.GetFormattedString(), StringComparison.OrdinalIgnoreCase))
                Case XlAutoFilterOperator.xlTop10Items
                    Dim count As Integer = Convert.ToInt32(criteria1, CultureInfo.InvariantCulture)
                    Return Function(cell, all)
                               Dim numbers = all.Where(Function(c) c.Value.IsNumber).Select(Function(c) c.Value.GetNumber()).OrderByDescending(Function(n) n).ToList()
                               Return cell.Value.IsNumber AndAlso numbers.Count > 0 AndAlso cell.Value.GetNumber() >= numbers(Math.Min(count, numbers.Count) - 1)
                           End Function
                Case XlAutoFilterOperator.xlFilterDynamic
                    Return DynamicCriterion(CType(Convert.ToInt32(criteria1), XlDynamicFilterCriteria))
                Case XlAutoFilterOperator.xlOr
                    Dim a = Comparison(criteria1), b = Comparison(criteria2)
                    Return Function(cell, all) a(cell) OrElse (Not IsMissing(criteria2) AndAlso b(cell))
                Case Else
                    Dim a = Comparison(criteria1)
                    If IsMissing(criteria2) Then
                        Return Function(cell, all) a(cell)
                    End If
                    Dim b = Comparison(criteria2)
                    Return Function(cell, all) a(cell) AndAlso b(cell)
            End Select
        End Function

        ' "=x", "<>x", ">x", ">=x", "<x", "<=x" or "x", with the * ? ~ wildcards for text; numbers and
        ' dates compare as numbers. "=" alone matches empty cells.
        Private Shared Function Comparison(criterion As Object) As Func(Of IXLCell, Boolean)
            Dim text As String = Convert.ToString(criterion, CultureInfo.InvariantCulture)
            Dim m As Match = Regex.Match(text, "^(<>|>=|<=|=|>|<)?(.*)$", RegexOptions.Singleline)
            Dim op As String = If(m.Groups(1).Value = "", "=", m.Groups(1).Value)
            Dim operand As String = m.Groups(2).Value
            Dim number As Double
            Dim isNumber As Boolean = Double.TryParse(operand, NumberStyles.Float, CultureInfo.InvariantCulture, number)
            Dim [date] As DateTime
            If Not isNumber AndAlso DateTime.TryParse(operand, CultureInfo.InvariantCulture, DateTimeStyles.None, [date]) Then
                isNumber = True
                number = [date].ToOADate()
            End If
            Dim pattern As New Regex("^" & Regex.Escape(operand).Replace("~\*", ChrW(1)).Replace("~\?", ChrW(2)).Replace("\*", ".*").Replace("\?", ".").Replace(ChrW(1), "\*").Replace(ChrW(2), "\?") & "$",
                                     RegexOptions.IgnoreCase Or RegexOptions.Singleline)
            Return Function(cell)
                       Dim v = cell.Value
                       Dim compared As Integer
                       If isNumber AndAlso (v.IsNumber OrElse v.IsDateTime) AndAlso op <> "=" AndAlso op <> "<>" OrElse
                          isNumber AndAlso (v.IsNumber OrElse v.IsDateTime) Then
                           compared = If(v.IsNumber, v.GetNumber(), v.GetDateTime().ToOADate()).CompareTo(number)
                       ElseIf op = "=" OrElse op = "<>" Then
                           Dim equal As Boolean = If(operand = "", v.IsBlank, pattern.IsMatch(cell.GetFormattedString()))
                           Return If(op = "=", equal, Not equal)
                       ElseIf isNumber OrElse v.IsBlank Then
                           Return False
                       Else
                           compared = String.Compare(cell.GetFormattedString(), operand, StringComparison.OrdinalIgnoreCase)
                       End If
                       Select Case op
                           Case "="
                               Return compared = 0
                           Case "<>"
                               Return compared <> 0
                           Case ">"
                               Return compared > 0
                           Case ">="
                               Return compared >= 0
                           Case "<"
                               Return compared < 0
                           Case Else
                               Return compared <= 0
                       End Select
                   End Function
        End Function

        ' Above/below the average of the field, or a date in the period, counted from today.
        Private Shared Function DynamicCriterion(kind As XlDynamicFilterCriteria) As Func(Of IXLCell, List(Of IXLCell), Boolean)
            If kind = XlDynamicFilterCriteria.xlFilterAboveAverage OrElse kind = XlDynamicFilterCriteria.xlFilterBelowAverage Then
                Return Function(cell, all)
                           Dim numbers = all.Where(Function(c) c.Value.IsNumber).Select(Function(c) c.Value.GetNumber()).ToList()
                           If Not cell.Value.IsNumber OrElse numbers.Count = 0 Then Return False
                           Return If(kind = XlDynamicFilterCriteria.xlFilterAboveAverage, cell.Value.GetNumber() > numbers.Average(), cell.Value.GetNumber() < numbers.Average())
                       End Function
            End If
            Dim today As DateTime = DateTime.Today
            Dim weekStart As DateTime = today.AddDays(-CInt(today.DayOfWeek))
            Dim monthStart As New DateTime(today.Year, today.Month, 1)
            Dim quarterStart As New DateTime(today.Year, ((today.Month - 1) \ 3) * 3 + 1, 1)
            Dim from As DateTime, until As DateTime
            Select Case kind
                Case XlDynamicFilterCriteria.xlFilterToday : from = today : until = today.AddDays(1)
                Case XlDynamicFilterCriteria.xlFilterYesterday : from = today.AddDays(-1) : until = today
                Case XlDynamicFilterCriteria.xlFilterTomorrow : from = today.AddDays(1) : until = today.AddDays(2)
                Case XlDynamicFilterCriteria.xlFilterThisWeek : from = weekStart : until = weekStart.AddDays(7)
                Case XlDynamicFilterCriteria.xlFilterLastWeek : from = weekStart.AddDays(-7) : until = weekStart
                Case XlDynamicFilterCriteria.xlFilterNextWeek : from = weekStart.AddDays(7) : until = weekStart.AddDays(14)
                Case XlDynamicFilterCriteria.xlFilterThisMonth : from = monthStart : until = monthStart.AddMonths(1)
                Case XlDynamicFilterCriteria.xlFilterLastMonth : from = monthStart.AddMonths(-1) : until = monthStart
                Case XlDynamicFilterCriteria.xlFilterNextMonth : from = monthStart.AddMonths(1) : until = monthStart.AddMonths(2)
                Case XlDynamicFilterCriteria.xlFilterThisQuarter : from = quarterStart : until = quarterStart.AddMonths(3)
                Case XlDynamicFilterCriteria.xlFilterLastQuarter : from = quarterStart.AddMonths(-3) : until = quarterStart
                Case XlDynamicFilterCriteria.xlFilterNextQuarter : from = quarterStart.AddMonths(3) : until = quarterStart.AddMonths(6)
                Case XlDynamicFilterCriteria.xlFilterThisYear : from = New DateTime(today.Year, 1, 1) : until = from.AddYears(1)
                Case XlDynamicFilterCriteria.xlFilterLastYear : from = New DateTime(today.Year - 1, 1, 1) : until = from.AddYears(1)
                Case XlDynamicFilterCriteria.xlFilterNextYear : from = New DateTime(today.Year + 1, 1, 1) : until = from.AddYears(1)
                Case XlDynamicFilterCriteria.xlFilterYearToDate : from = New DateTime(today.Year, 1, 1) : until = today.AddDays(1)
                Case Else
                    If kind >= XlDynamicFilterCriteria.xlFilterAllDatesInPeriodJanuary Then
                        Dim month As Integer = kind - XlDynamicFilterCriteria.xlFilterAllDatesInPeriodJanuary + 1
                        Return Function(cell, all) cell.Value.IsDateTime AndAlso cell.Value.GetDateTime().Month = month
                    End If
                    Dim quarter As Integer = kind - XlDynamicFilterCriteria.xlFilterAllDatesInPeriodQuarter1 + 1
                    Return Function(cell, all) cell.Value.IsDateTime AndAlso (cell.Value.GetDateTime().Month - 1) \ 3 + 1 = quarter
            End Select
            Return Function(cell, all) cell.Value.IsDateTime AndAlso cell.Value.GetDateTime() >= from AndAlso cell.Value.GetDateTime() < until
        End Function
    End Class

    ' Worksheet.ListObjects: the sheet's tables, by 1-based position or name.
    <ClassInterface(ClassInterfaceType.None)>
    Public Class ListObjectsClass
        Implements ListObjects

        Private ReadOnly _sheet As WorksheetClass

        Friend Sub New(sheet As WorksheetClass)
            _sheet = sheet
        End Sub

        Private Function Tables() As List(Of ListObjectClass)
            Return _sheet.XL.Tables.Select(Function(t) New ListObjectClass(_sheet, t)).ToList()
        End Function

        Public ReadOnly Property _Default(Index As Object) As ListObject Implements ListObjects._Default
            Get
                Dim all = Tables()
                If TypeOf Index Is String Then
                    Dim found = all.FirstOrDefault(Function(t) String.Equals(t.Name, CStr(Index), StringComparison.OrdinalIgnoreCase))
                    If found Is Nothing Then
                        Throw NotFound(Index)
                    End If
                    Return found
                End If
                Dim position As Integer = Convert.ToInt32(Index)
                If position < 1 OrElse position > all.Count Then
                    Throw NotFound(Index)
                End If
                Return all(position - 1)
            End Get
        End Property

        Public ReadOnly Property Count As Integer Implements ListObjects.Count
            Get
                Return _sheet.XL.Tables.Count()
            End Get
        End Property

        Public Function GetEnumerator() As IEnumerator Implements ListObjects.GetEnumerator, IEnumerable.GetEnumerator
            Return Tables().GetEnumerator()
        End Function
    End Class

    ' One table (ListObject).
    <ClassInterface(ClassInterfaceType.None)>
    Public Class ListObjectClass
        Implements ListObject, AutoFilter

        Private ReadOnly _sheet As WorksheetClass
        Private ReadOnly _table As IXLTable

        Friend Sub New(sheet As WorksheetClass, table As IXLTable)
            _sheet = sheet
            _table = table
        End Sub

        Public ReadOnly Property _Default As String Implements ListObject._Default
            Get
                Return _table.Name
            End Get
        End Property

        Public Property Name As String Implements ListObject.Name
            Get
                Return _table.Name
            End Get
            Set(value As String)
                _table.Name = value
            End Set
        End Property

        Public ReadOnly Property Range As Range Implements ListObject.Range
            Get
                Dim a = _table.RangeAddress
                Return New RangeClass(_sheet, a.FirstAddress.RowNumber, a.FirstAddress.ColumnNumber, a.LastAddress.RowNumber, a.LastAddress.ColumnNumber)
            End Get
        End Property

        ' Nothing for a table without a header row.
        Public ReadOnly Property HeaderRowRange As Range Implements ListObject.HeaderRowRange
            Get
                If Not _table.ShowHeaderRow Then
                    Return Nothing
                End If
                Dim a = _table.RangeAddress
                Return New RangeClass(_sheet, a.FirstAddress.RowNumber, a.FirstAddress.ColumnNumber, a.FirstAddress.RowNumber, a.LastAddress.ColumnNumber)
            End Get
        End Property

        ' Nothing when the table shows no filter buttons.
        Public ReadOnly Property AutoFilter As AutoFilter Implements ListObject.AutoFilter
            Get
                Return If(_table.ShowAutoFilter, Me, Nothing)
            End Get
        End Property

        Public Sub ShowAllData() Implements AutoFilter.ShowAllData
            _sheet.ShowAll()
        End Sub
    End Class

    ' Worksheet.Protection: what a protected sheet still allows.
    <ClassInterface(ClassInterfaceType.None)>
    Public Class ProtectionClass
        Implements Protection

        Private ReadOnly _protection As IXLSheetProtection

        Friend Sub New(protection As IXLSheetProtection)
            _protection = protection
        End Sub

        Public ReadOnly Property AllowFormattingCells As Boolean Implements Protection.AllowFormattingCells
            Get
                Return _protection.AllowedElements.HasFlag(XLSheetProtectionElements.FormatCells)
            End Get
        End Property

        Public ReadOnly Property AllowFormattingColumns As Boolean Implements Protection.AllowFormattingColumns
            Get
                Return _protection.AllowedElements.HasFlag(XLSheetProtectionElements.FormatColumns)
            End Get
        End Property

        Public ReadOnly Property AllowFormattingRows As Boolean Implements Protection.AllowFormattingRows
            Get
                Return _protection.AllowedElements.HasFlag(XLSheetProtectionElements.FormatRows)
            End Get
        End Property
    End Class

End Namespace
