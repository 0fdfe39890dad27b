' Stand-in for Microsoft Excel's interop assembly: a block of cells on one worksheet (Range), over
' ClosedXML. Ranges stay lazy: Cells, Rows and Columns of a sheet are the whole 2^20 x 2^14 grid, and
' Find, Value and the other members read only the cells that hold something. A range made by Rows or
' Columns indexes and enumerates rows or columns, as Excel's do. Value and Address are also public
' parameterless properties, because the C# runtime binder (the agent reaches them through `dynamic`)
' cannot bind VB parameterized properties.
Imports System.Globalization
Imports System.Runtime.InteropServices
Imports System.Text
Imports System.Text.RegularExpressions
Imports ClosedXML.Excel

Namespace Global.Microsoft.Office.Interop.Excel

    Friend Enum RangeKind
        Cells
        Rows
        Columns
    End Enum

    <ClassInterface(ClassInterfaceType.None)>
    Public Class RangeClass
        Implements Range

        Friend Const MaxRow As Integer = 1048576
        Friend Const MaxColumn As Integer = 16384

        Private ReadOnly _sheet As WorksheetClass
        Private ReadOnly _kind As RangeKind
        Friend ReadOnly Row1, Column1, Row2, Column2 As Integer

        ' The settings of the last Find, which FindNext repeats, as in Excel.
        Private _findWhat As Object
        Private _findLookIn, _findLookAt, _findOrder, _findCase As Object

        Friend Sub New(sheet As WorksheetClass, row1 As Integer, column1 As Integer, row2 As Integer, column2 As Integer,
                       Optional kind As RangeKind = RangeKind.Cells)
            If row1 < 1 OrElse column1 < 1 OrElse row2 > MaxRow OrElse column2 > MaxColumn Then
                Throw MethodFailed("Application-defined or object-defined error.")
            End If
            _sheet = sheet
            Me.Row1 = Math.Min(row1, row2)
            Me.Row2 = Math.Max(row1, row2)
            Me.Column1 = Math.Min(column1, column2)
            Me.Column2 = Math.Max(column1, column2)
            _kind = kind
        End Sub

        Private ReadOnly Property XL As IXLWorksheet
            Get
                Return _sheet.XL
            End Get
        End Property

        Private ReadOnly Property IsEntireColumns As Boolean
            Get
                Return Row1 = 1 AndAlso Row2 = MaxRow
            End Get
        End Property

        Private ReadOnly Property IsEntireRows As Boolean
            Get
                Return Column1 = 1 AndAlso Column2 = MaxColumn
            End Get
        End Property

        Private ReadOnly Property IsSingleCell As Boolean
            Get
                Return Row1 = Row2 AndAlso Column1 = Column2
            End Get
        End Property

        Private Function Of_(row1 As Integer, column1 As Integer, row2 As Integer, column2 As Integer,
                             Optional kind As RangeKind = RangeKind.Cells) As RangeClass
            Return New RangeClass(_sheet, row1, column1, row2, column2, kind)
        End Function

        ' A1-style references: "B2", "$B$2:$D$5", "C:E", "3:7"; relative to the sheet.
        Friend Shared Function Parse(sheet As WorksheetClass, reference As String) As RangeClass
            Dim parts As String() = reference.Replace("$", "").Trim().Split(":"c)
            If parts.Length > 2 OrElse parts(0) = "" Then
                Throw BadReference()
            End If
            Dim a = ParsePart(parts(0))
            Dim b = If(parts.Length = 2, ParsePart(parts(1)), a)
            If (a.Item1 = 0) <> (b.Item1 = 0) OrElse (a.Item2 = 0) <> (b.Item2 = 0) Then
                Throw BadReference()
            End If
            If a.Item1 = 0 Then
                Return New RangeClass(sheet, 1, a.Item2, MaxRow, b.Item2)
            End If
            If a.Item2 = 0 Then
                Return New RangeClass(sheet, a.Item1, 1, b.Item1, MaxColumn)
            End If
            Return New RangeClass(sheet, a.Item1, a.Item2, b.Item1, b.Item2)
        End Function

        ' What .NET reports for Excel's error on a reference it cannot read.
        Private Shared Function BadReference() As COMException
            Return New COMException("Exception from HRESULT: 0x800A03EC", ExcelMethodFailed)
        End Function

        ' (row, column) of "B2", (0, column) of "B", (row, 0) of "2".
        Private Shared Function ParsePart(part As String) As Tuple(Of Integer, Integer)
            Dim m As Match = Regex.Match(part, "^([A-Za-z]{0,3})([0-9]{0,7})$")
            If Not m.Success OrElse part = "" Then
                Throw BadReference()
            End If
            Dim column As Integer = 0
            If m.Groups(1).Value <> "" Then
                column = XLHelper.GetColumnNumberFromLetter(m.Groups(1).Value.ToUpperInvariant())
            End If
            Dim row As Integer = If(m.Groups(2).Value = "", 0, Integer.Parse(m.Groups(2).Value))
            If column > MaxColumn OrElse row > MaxRow OrElse (m.Groups(2).Value <> "" AndAlso row = 0) Then
                Throw BadReference()
            End If
            Return Tuple.Create(row, column)
        End Function

        ' The smallest range holding both.
        Friend Shared Function Span(a As RangeClass, b As RangeClass) As RangeClass
            Return New RangeClass(a._sheet, Math.Min(a.Row1, b.Row1), Math.Min(a.Column1, b.Column1),
                                  Math.Max(a.Row2, b.Row2), Math.Max(a.Column2, b.Column2))
        End Function

        Friend Function Overlap(other As RangeClass) As RangeClass
            If other._sheet IsNot _sheet Then
                Return Nothing
            End If
            Dim r1 = Math.Max(Row1, other.Row1), r2 = Math.Min(Row2, other.Row2)
            Dim c1 = Math.Max(Column1, other.Column1), c2 = Math.Min(Column2, other.Column2)
            If r1 > r2 OrElse c1 > c2 Then
                Return Nothing
            End If
            Return Of_(r1, c1, r2, c2)
        End Function

        Private Function XLRange() As IXLRange
            Return XL.Range(Row1, Column1, Row2, Column2)
        End Function

        ' The style to set: whole rows and columns through their own styles, other blocks cell by cell.
        Friend Function Style() As IXLStyle
            If IsEntireRows AndAlso IsEntireColumns Then
                Return XL.Style
            ElseIf IsEntireRows Then
                Return XL.Rows(Row1, Row2).Style
            ElseIf IsEntireColumns Then
                Return XL.Columns(Column1, Column2).Style
            End If
            Return XLRange().Style
        End Function

        ' The style to read: the first cell's.
        Friend Function FirstStyle() As IXLStyle
            Return XL.Cell(Row1, Column1).Style
        End Function

        ' ---- Item, _Default --------------------------------------------------------------------

        Public Default Property _Default(<[Optional]> RowIndex As Object, <[Optional]> ColumnIndex As Object) As Object Implements Range._Default
            Get
                If IsMissing(RowIndex) AndAlso IsMissing(ColumnIndex) Then
                    Return Value
                End If
                Return Item(RowIndex, ColumnIndex)
            End Get
            Set(value As Object)
                If IsMissing(RowIndex) AndAlso IsMissing(ColumnIndex) Then
                    Me.Value = value
                Else
                    DirectCast(Item(RowIndex, ColumnIndex), RangeClass).Value = value
                End If
            End Set
        End Property

        ' Positions are 1-based and relative to the first cell, and may lie outside the range. One
        ' number (a numeric string too) counts cells row by row (rows or columns for a range from Rows
        ' or Columns).
        Public Property Item(RowIndex As Object, <[Optional]> ColumnIndex As Object) As Object Implements Range.Item
            Get
                If TypeOf RowIndex Is String AndAlso IsMissing(ColumnIndex) AndAlso Not IsNumeric(RowIndex) Then
                    Dim text As String = CStr(RowIndex)
                    Select Case _kind
                        Case RangeKind.Rows
                            Dim p As String() = text.Split(":"c)
                            Return Of_(Row1 + Index(p(0)) - 1, Column1, Row1 + Index(p(p.Length - 1)) - 1, Column2, RangeKind.Rows)
                        Case RangeKind.Columns
                            Dim p As String() = text.Replace("$", "").Split(":"c)
                            Dim first = ColumnIndexOf(p(0)), last = ColumnIndexOf(p(p.Length - 1))
                            Return Of_(Row1, Column1 + first - 1, Row2, Column1 + last - 1, RangeKind.Columns)
                        Case Else
                            Dim relative As RangeClass = Parse(_sheet, text)
                            Return Of_(Row1 + relative.Row1 - 1, Column1 + relative.Column1 - 1,
                                       Row1 + relative.Row2 - 1, Column1 + relative.Column2 - 1)
                    End Select
                End If
                Dim r As Integer = Index(RowIndex)
                If Not IsMissing(ColumnIndex) Then
                    Dim c As Integer = Index(ColumnIndex)
                    Return Of_(Row1 + r - 1, Column1 + c - 1, Row1 + r - 1, Column1 + c - 1)
                End If
                Select Case _kind
                    Case RangeKind.Rows
                        Return Of_(Row1 + r - 1, Column1, Row1 + r - 1, Column2, RangeKind.Rows)
                    Case RangeKind.Columns
                        Return Of_(Row1, Column1 + r - 1, Row2, Column1 + r - 1, RangeKind.Columns)
                End Select
                Dim width As Integer = Column2 - Column1 + 1
                Return Of_(Row1 + (r - 1) \ width, Column1 + (r - 1) Mod width, Row1 + (r - 1) \ width, Column1 + (r - 1) Mod width)
            End Get
            Set(value As Object)
                DirectCast(Item(RowIndex, ColumnIndex), RangeClass).Value = value
            End Set
        End Property

        Private Shared Function Index(value As Object) As Integer
            Dim number As Double
            If TypeOf value Is String Then
                If Not Double.TryParse(CStr(value), NumberStyles.Float, CultureInfo.InvariantCulture, number) Then
                    Throw MethodFailed("Type mismatch.")
                End If
            Else
                number = Convert.ToDouble(value)
            End If
            If number < 1 Then
                Throw MethodFailed("Application-defined or object-defined error.")
            End If
            Return CInt(Math.Floor(number))
        End Function

        Private Shared Function ColumnIndexOf(text As String) As Integer
            Dim number As Integer
            If Integer.TryParse(text, number) Then
                Return number
            End If
            If Not Regex.IsMatch(text, "^[A-Za-z]{1,3}$") Then
                Throw MethodFailed("Type mismatch.")
            End If
            Return XLHelper.GetColumnNumberFromLetter(text.ToUpperInvariant())
        End Function

        ' ---- Address ---------------------------------------------------------------------------

        Public ReadOnly Property Address As String
            Get
                Return AddressOf_(True, True)
            End Get
        End Property

        Private ReadOnly Property AddressWith(<[Optional]> RowAbsolute As Object, <[Optional]> ColumnAbsolute As Object,
                                              Optional ReferenceStyle As XlReferenceStyle = XlReferenceStyle.xlA1,
                                              Optional External As Object = Nothing, Optional RelativeTo As Object = Nothing) As String Implements Range.Address
            Get
                Return AddressOf_(IsMissing(RowAbsolute) OrElse Convert.ToBoolean(RowAbsolute),
                                  IsMissing(ColumnAbsolute) OrElse Convert.ToBoolean(ColumnAbsolute))
            End Get
        End Property

        ' $B$2, $B$2:$D$5, $3:$7 (whole rows), $C:$E (whole columns).
        Private Function AddressOf_(rowAbsolute As Boolean, columnAbsolute As Boolean) As String
            Dim r As String = If(rowAbsolute, "$", "")
            Dim c As String = If(columnAbsolute, "$", "")
            If IsEntireRows Then
                Return r & Row1 & ":" & r & Row2
            End If
            If IsEntireColumns Then
                Return c & XLHelper.GetColumnLetterFromNumber(Column1) & ":" & c & XLHelper.GetColumnLetterFromNumber(Column2)
            End If
            Dim first As String = c & XLHelper.GetColumnLetterFromNumber(Column1) & r & Row1
            If IsSingleCell Then
                Return first
            End If
            Return first & ":" & c & XLHelper.GetColumnLetterFromNumber(Column2) & r & Row2
        End Function

        ' ---- Shape -----------------------------------------------------------------------------

        Public ReadOnly Property Cells As Range Implements Range.Cells
            Get
                Return Of_(Row1, Column1, Row2, Column2)
            End Get
        End Property

        Public ReadOnly Property Rows As Range Implements Range.Rows
            Get
                Return Of_(Row1, Column1, Row2, Column2, RangeKind.Rows)
            End Get
        End Property

        Public ReadOnly Property Columns As Range Implements Range.Columns
            Get
                Return Of_(Row1, Column1, Row2, Column2, RangeKind.Columns)
            End Get
        End Property

        Public ReadOnly Property EntireRow As Range Implements Range.EntireRow
            Get
                Return Of_(Row1, 1, Row2, MaxColumn, RangeKind.Rows)
            End Get
        End Property

        Public ReadOnly Property EntireColumn As Range Implements Range.EntireColumn
            Get
                Return Of_(1, Column1, MaxRow, Column2, RangeKind.Columns)
            End Get
        End Property

        Public ReadOnly Property Row As Integer Implements Range.Row
            Get
                Return Row1
            End Get
        End Property

        Public ReadOnly Property Column As Integer Implements Range.Column
            Get
                Return Column1
            End Get
        End Property

        Public ReadOnly Property Worksheet As Worksheet Implements Range.Worksheet
            Get
                Return _sheet
            End Get
        End Property

        Public ReadOnly Property Font As Font Implements Range.Font
            Get
                Return New FontClass(Me)
            End Get
        End Property

        Public ReadOnly Property Interior As Interior Implements Range.Interior
            Get
                Return New InteriorClass(Me)
            End Get
        End Property

        ' Rows, columns or cells in order; cells go row by row.
        Public Iterator Function GetEnumerator() As IEnumerator Implements IEnumerable.GetEnumerator
            Select Case _kind
                Case RangeKind.Rows
                    For r As Integer = Row1 To Row2
                        Yield Of_(r, Column1, r, Column2, RangeKind.Rows)
                    Next
                Case RangeKind.Columns
                    For c As Integer = Column1 To Column2
                        Yield Of_(Row1, c, Row2, c, RangeKind.Columns)
                    Next
                Case Else
                    For r As Integer = Row1 To Row2
                        For c As Integer = Column1 To Column2
                            Yield Of_(r, c, r, c)
                        Next
                    Next
            End Select
        End Function

        ' ---- Values ----------------------------------------------------------------------------

        ' One cell gives its value; a block gives a 1-based array, row by row. Dates come as DateTime.
        Public Property Value As Object
            Get
                Return Values(False)
            End Get
            Set(value As Object)
                SetValues(value)
            End Set
        End Property

        Private Property ValueOf(<[Optional]> RangeValueDataType As Object) As Object Implements Range.Value
            Get
                Return Values(False)
            End Get
            Set(value As Object)
                SetValues(value)
            End Set
        End Property

        ' As Value, with dates as serial numbers and currency as Double.
        Public Property Value2 As Object Implements Range.Value2
            Get
                Return Values(True)
            End Get
            Set(value As Object)
                SetValues(value)
            End Set
        End Property

        Private Function Values(serial As Boolean) As Object
            If IsSingleCell Then
                Return CellValue(XL.Cell(Row1, Column1), serial)
            End If
            Dim rows As Integer = Row2 - Row1 + 1, columns As Integer = Column2 - Column1 + 1
            Dim result As Array = Array.CreateInstance(GetType(Object), {rows, columns}, {1, 1})
            For Each cell In XL.CellsUsed(Function(c) c.Address.RowNumber >= Row1 AndAlso c.Address.RowNumber <= Row2 AndAlso
                                                      c.Address.ColumnNumber >= Column1 AndAlso c.Address.ColumnNumber <= Column2)
                result.SetValue(CellValue(cell, serial), cell.Address.RowNumber - Row1 + 1, cell.Address.ColumnNumber - Column1 + 1)
            Next
            Return result
        End Function

        Friend Shared Function CellValue(cell As IXLCell, serial As Boolean) As Object
            Dim v As XLCellValue = cell.Value
            Select Case v.Type
                Case XLDataType.Blank
                    Return Nothing
                Case XLDataType.Boolean
                    Return v.GetBoolean()
                Case XLDataType.Number
                    If Not serial AndAlso IsCurrency(cell.Style.NumberFormat.Format) Then
                        Return CDec(v.GetNumber())
                    End If
                    Return v.GetNumber()
                Case XLDataType.Text
                    Return v.GetText()
                Case XLDataType.DateTime
                    If serial Then
                        Return v.GetDateTime().ToOADate()
                    End If
                    Return v.GetDateTime()
                Case XLDataType.TimeSpan
                    Return v.GetTimeSpan().TotalDays
                Case Else
                    Return ErrorCode(v.GetError())
            End Select
        End Function

        Private Shared Function IsCurrency(format As String) As Boolean
            Return format IsNot Nothing AndAlso (format.Contains("[$") OrElse format.Contains("""$""") OrElse
                                                 format.Contains("€") OrElse format.Contains("£"))
        End Function

        ' Excel's CVErr values.
        Private Shared Function ErrorCode(value As XLError) As Integer
            Select Case value
                Case XLError.DivisionByZero
                    Return -2146826281
                Case XLError.NoValueAvailable
                    Return -2146826246
                Case XLError.NameNotRecognized
                    Return -2146826259
                Case XLError.NullValue
                    Return -2146826288
                Case XLError.NumberInvalid
                    Return -2146826252
                Case XLError.CellReference
                    Return -2146826265
                Case Else
                    Return -2146826273
            End Select
        End Function

        ' An array fills the block from its first element; a single value goes into every cell.
        Private Sub SetValues(value As Object)
            If TypeOf value Is Array AndAlso DirectCast(value, Array).Rank = 2 Then
                Dim values As Array = DirectCast(value, Array)
                Dim r0 = values.GetLowerBound(0), c0 = values.GetLowerBound(1)
                For r As Integer = Row1 To Row2
                    For c As Integer = Column1 To Column2
                        Dim i = r - Row1 + r0, j = c - Column1 + c0
                        If i <= values.GetUpperBound(0) AndAlso j <= values.GetUpperBound(1) Then
                            SetCell(XL.Cell(r, c), values.GetValue(i, j))
                        Else
                            SetCell(XL.Cell(r, c), CVErrNA)
                        End If
                    Next
                Next
                Return
            End If
            If TypeOf value Is Array Then
                Dim values As Array = DirectCast(value, Array)
                For r As Integer = Row1 To Row2
                    For c As Integer = Column1 To Column2
                        Dim j = c - Column1 + values.GetLowerBound(0)
                        SetCell(XL.Cell(r, c), If(j <= values.GetUpperBound(0), values.GetValue(j), CVErrNA))
                    Next
                Next
                Return
            End If
            If (Row2 - Row1 + 1.0) * (Column2 - Column1 + 1.0) > 1000000 Then
                Throw MethodFailed("Not enough memory.")
            End If
            For r As Integer = Row1 To Row2
                For c As Integer = Column1 To Column2
                    SetCell(XL.Cell(r, c), value)
                Next
            Next
        End Sub

        Private Shared ReadOnly CVErrNA As New Object()

        ' A string is read as Excel reads typed input: a formula, a number, TRUE/FALSE or text, unless
        ' the cell is formatted as text (@).
        Friend Shared Sub SetCell(cell As IXLCell, value As Object)
            If value Is CVErrNA Then
                cell.Value = XLError.NoValueAvailable
            ElseIf value Is Nothing OrElse TypeOf value Is DBNull Then
                cell.Value = Blank.Value
            ElseIf TypeOf value Is String Then
                Dim text As String = CStr(value)
                Dim number As Double
                If cell.Style.NumberFormat.Format = "@" Then
                    cell.Value = text
                ElseIf text.StartsWith("=") AndAlso text.Length > 1 Then
                    cell.FormulaA1 = text.Substring(1)
                ElseIf Double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, number) Then
                    cell.Value = number
                ElseIf String.Equals(text, "TRUE", StringComparison.OrdinalIgnoreCase) OrElse String.Equals(text, "FALSE", StringComparison.OrdinalIgnoreCase) Then
                    cell.Value = String.Equals(text, "TRUE", StringComparison.OrdinalIgnoreCase)
                Else
                    cell.Value = text
                End If
            ElseIf TypeOf value Is Boolean Then
                cell.Value = CBool(value)
            ElseIf TypeOf value Is DateTime Then
                cell.Value = CDate(value)
            ElseIf TypeOf value Is TimeSpan Then
                cell.Value = DirectCast(value, TimeSpan)
            ElseIf TypeOf value Is IConvertible AndAlso TypeOf value IsNot Char Then
                cell.Value = Convert.ToDouble(value, CultureInfo.InvariantCulture)
            Else
                cell.Value = Convert.ToString(value, CultureInfo.InvariantCulture)
            End If
        End Sub

        ' The displayed text of one cell; of a block, the common text or Nothing.
        Public ReadOnly Property Text As Object Implements Range.Text
            Get
                Dim first As String = XL.Cell(Row1, Column1).GetFormattedString()
                If IsSingleCell Then
                    Return first
                End If
                For Each cell In XLRange().CellsUsed()
                    If cell.GetFormattedString() <> first Then
                        Return Nothing
                    End If
                Next
                Return first
            End Get
        End Property

        ' Whole columns report and set their columns; any other range its rows.
        Public Property Hidden As Object Implements Range.Hidden
            Get
                If IsEntireColumns AndAlso Not IsEntireRows Then
                    For c As Integer = Column1 To Column2
                        If Not XL.Column(c).IsHidden Then
                            Return False
                        End If
                    Next
                    Return True
                End If
                Dim lastUsed As IXLRow = XL.LastRowUsed(XLCellsUsedOptions.All)
                For r As Integer = Row1 To Math.Min(Row2, Math.Max(Row1, If(lastUsed Is Nothing, 0, lastUsed.RowNumber())))
                    If Not XL.Row(r).IsHidden Then
                        Return False
                    End If
                Next
                Return XL.Row(Row2).IsHidden
            End Get
            Set(value As Object)
                If IsEntireColumns AndAlso Not IsEntireRows Then
                    If Convert.ToBoolean(value) Then XL.Columns(Column1, Column2).Hide() Else XL.Columns(Column1, Column2).Unhide()
                Else
                    If Convert.ToBoolean(value) Then XL.Rows(Row1, Row2).Hide() Else XL.Rows(Row1, Row2).Unhide()
                End If
            End Set
        End Property

        ' ---- Formats ---------------------------------------------------------------------------

        Public Property HorizontalAlignment As Object Implements Range.HorizontalAlignment
            Get
                Select Case FirstStyle().Alignment.Horizontal
                    Case XLAlignmentHorizontalValues.Left
                        Return XlHAlign.xlHAlignLeft
                    Case XLAlignmentHorizontalValues.Center
                        Return XlHAlign.xlHAlignCenter
                    Case XLAlignmentHorizontalValues.Right
                        Return XlHAlign.xlHAlignRight
                    Case Else
                        Return XlHAlign.xlHAlignGeneral
                End Select
            End Get
            Set(value As Object)
                Dim align As XLAlignmentHorizontalValues
                Select Case CType(Convert.ToInt32(value), XlHAlign)
                    Case XlHAlign.xlHAlignLeft
                        align = XLAlignmentHorizontalValues.Left
                    Case XlHAlign.xlHAlignCenter
                        align = XLAlignmentHorizontalValues.Center
                    Case XlHAlign.xlHAlignRight
                        align = XLAlignmentHorizontalValues.Right
                    Case Else
                        align = XLAlignmentHorizontalValues.General
                End Select
                Style().Alignment.Horizontal = align
            End Set
        End Property

        Public Property VerticalAlignment As Object Implements Range.VerticalAlignment
            Get
                Select Case FirstStyle().Alignment.Vertical
                    Case XLAlignmentVerticalValues.Top
                        Return XlVAlign.xlVAlignTop
                    Case XLAlignmentVerticalValues.Center
                        Return XlVAlign.xlVAlignCenter
                    Case Else
                        Return XlVAlign.xlVAlignBottom
                End Select
            End Get
            Set(value As Object)
                Dim align As XLAlignmentVerticalValues
                Select Case CType(Convert.ToInt32(value), XlVAlign)
                    Case XlVAlign.xlVAlignTop
                        align = XLAlignmentVerticalValues.Top
                    Case XlVAlign.xlVAlignCenter
                        align = XLAlignmentVerticalValues.Center
                    Case Else
                        align = XLAlignmentVerticalValues.Bottom
                End Select
                Style().Alignment.Vertical = align
            End Set
        End Property

        ' "" sets General, as in Excel.
        Public Property NumberFormat As Object Implements Range.NumberFormat
            Get
                Dim format As String = FirstStyle().NumberFormat.Format
                Return If(String.IsNullOrEmpty(format), "General", format)
            End Get
            Set(value As Object)
                Dim format As String = Convert.ToString(value)
                Style().NumberFormat.Format = If(format = "", "General", format)
            End Set
        End Property

        Public Property NumberFormatLocal As Object Implements Range.NumberFormatLocal
            Get
                Return NumberFormat
            End Get
            Set(value As Object)
                NumberFormat = value
            End Set
        End Property

        Public Property WrapText As Object Implements Range.WrapText
            Get
                Return FirstStyle().Alignment.WrapText
            End Get
            Set(value As Object)
                Style().Alignment.WrapText = Convert.ToBoolean(value)
            End Set
        End Property

        Public Function AutoFit() As Object Implements Range.AutoFit
            If IsEntireColumns Then
                XL.Columns(Column1, Column2).AdjustToContents()
            ElseIf IsEntireRows Then
                XL.Rows(Row1, Row2).AdjustToContents()
            Else
                Throw MethodFailed("AutoFit method of Range class failed")
            End If
            Return True
        End Function

        ' ---- Insert, Delete --------------------------------------------------------------------

        ' Whole rows and columns move the sheet; other blocks shift only their own rows or columns.
        ' Without Shift, a block wider than tall shifts down, as in Excel.
        Public Function Insert(<[Optional]> Shift As Object, <[Optional]> CopyOrigin As Object) As Object Implements Range.Insert
            If IsEntireRows Then
                XL.Row(Row1).InsertRowsAbove(Row2 - Row1 + 1)
            ElseIf IsEntireColumns Then
                XL.Column(Column1).InsertColumnsBefore(Column2 - Column1 + 1)
            Else
                Dim down As Boolean = If(IsMissing(Shift), Column2 - Column1 >= Row2 - Row1,
                                         Convert.ToInt32(Shift) = XlInsertShiftDirection.xlShiftDown)
                If down Then
                    XLRange().InsertRowsAbove(Row2 - Row1 + 1)
                Else
                    XLRange().InsertColumnsBefore(Column2 - Column1 + 1)
                End If
            End If
            Return True
        End Function

        Public Function Delete(<[Optional]> Shift As Object) As Object Implements Range.Delete
            If IsEntireRows Then
                XL.Rows(Row1, Row2).Delete()
            ElseIf IsEntireColumns Then
                XL.Columns(Column1, Column2).Delete()
            Else
                Dim up As Boolean = If(IsMissing(Shift), Column2 - Column1 >= Row2 - Row1,
                                       Convert.ToInt32(Shift) = XlDeleteShiftDirection.xlShiftUp)
                XLRange().Delete(If(up, XLShiftDeletedCells.ShiftCellsUp, XLShiftDeletedCells.ShiftCellsLeft))
            End If
            Return True
        End Function

        ' ---- Find, FindNext, Replace -----------------------------------------------------------

        ' The first matching cell after After (by default the first cell, which is so checked last),
        ' wrapping at the end of the range; Nothing when none matches.
        Public Function Find(What As Object, <[Optional]> After As Object, <[Optional]> LookIn As Object,
                             <[Optional]> LookAt As Object, <[Optional]> SearchOrder As Object,
                             Optional SearchDirection As XlSearchDirection = XlSearchDirection.xlNext,
                             Optional MatchCase As Object = Nothing, Optional MatchByte As Object = Nothing,
                             Optional SearchFormat As Object = Nothing) As Range Implements Range.Find
            _findWhat = What
            _findLookIn = LookIn
            _findLookAt = LookAt
            _findOrder = SearchOrder
            _findCase = MatchCase
            Return Search(After, SearchDirection)
        End Function

        Public Function FindNext(<[Optional]> After As Object) As Range Implements Range.FindNext
            If _findWhat Is Nothing Then
                Return Nothing
            End If
            Return Search(After, XlSearchDirection.xlNext)
        End Function

        Private Function Search(after As Object, direction As XlSearchDirection) As RangeClass
            Dim byColumns As Boolean = Not IsMissing(_findOrder) AndAlso Convert.ToInt32(_findOrder) = XlSearchOrder.xlByColumns
            Dim pattern As Regex = Matcher(_findWhat, _findLookAt, _findCase, False)
            Dim formulas As Boolean = IsMissing(_findLookIn) OrElse Convert.ToInt32(_findLookIn) = XlFindLookIn.xlFormulas
            Dim start As RangeClass = If(IsMissing(after), Of_(Row1, Column1, Row1, Column1), DirectCast(after, RangeClass))
            Dim key As Func(Of Integer, Integer, Long) = Function(r, c) If(byColumns, CLng(c) * (MaxRow + 1L) + r, CLng(r) * (MaxColumn + 1L) + c)
            Dim startKey As Long = key(start.Row1, start.Column1)
            Dim hits As New List(Of Tuple(Of Long, IXLCell))
            For Each cell In UsedCells()
                If pattern.IsMatch(SearchText(cell, formulas)) Then
                    hits.Add(Tuple.Create(key(cell.Address.RowNumber, cell.Address.ColumnNumber), cell))
                End If
            Next
            If hits.Count = 0 Then
                Return Nothing
            End If
            hits.Sort(Function(a, b) a.Item1.CompareTo(b.Item1))
            Dim found As Tuple(Of Long, IXLCell)
            If direction = XlSearchDirection.xlPrevious Then
                found = If(hits.LastOrDefault(Function(h) h.Item1 < startKey), hits(hits.Count - 1))
            Else
                found = If(hits.FirstOrDefault(Function(h) h.Item1 > startKey), hits(0))
            End If
            Return Of_(found.Item2.Address.RowNumber, found.Item2.Address.ColumnNumber,
                       found.Item2.Address.RowNumber, found.Item2.Address.ColumnNumber)
        End Function

        Private Function UsedCells() As IEnumerable(Of IXLCell)
            Return XL.CellsUsed(Function(c) c.Address.RowNumber >= Row1 AndAlso c.Address.RowNumber <= Row2 AndAlso
                                            c.Address.ColumnNumber >= Column1 AndAlso c.Address.ColumnNumber <= Column2 AndAlso
                                            Not c.Value.IsBlank)
        End Function

        Private Shared Function SearchText(cell As IXLCell, formulas As Boolean) As String
            If formulas AndAlso cell.HasFormula Then
                Return "=" & cell.FormulaA1
            End If
            If formulas Then
                Return Convert.ToString(CellValue(cell, True), CultureInfo.InvariantCulture)
            End If
            Return cell.GetFormattedString()
        End Function

        ' Excel's wildcards: * any text, ? one character, ~ escapes the next one.
        Private Shared Function Matcher(what As Object, lookAt As Object, matchCase As Object, forReplace As Boolean) As Regex
            Dim pattern As New StringBuilder()
            Dim text As String = Convert.ToString(what, CultureInfo.InvariantCulture)
            Dim i As Integer = 0
            While i < text.Length
                Dim ch As Char = text(i)
                If ch = "~"c AndAlso i + 1 < text.Length Then
                    pattern.Append(Regex.Escape(text(i + 1).ToString()))
                    i += 1
                ElseIf ch = "*"c Then
                    pattern.Append(".*")
                ElseIf ch = "?"c Then
                    pattern.Append(".")
                Else
                    pattern.Append(Regex.Escape(ch.ToString()))
                End If
                i += 1
            End While
            Dim whole As Boolean = Not IsMissing(lookAt) AndAlso Convert.ToInt32(lookAt) = XlLookAt.xlWhole
            Dim body As String = If(whole, "^(?:" & pattern.ToString() & ")$", pattern.ToString())
            Dim options As RegexOptions = RegexOptions.Singleline
            If IsMissing(matchCase) OrElse Not Convert.ToBoolean(matchCase) Then
                options = options Or RegexOptions.IgnoreCase
            End If
            Return New Regex(body, options)
        End Function

        ' Replaces What (whole cells or their parts) in every cell of the range that holds it.
        Public Function Replace(What As Object, Replacement As Object, <[Optional]> LookAt As Object,
                                <[Optional]> SearchOrder As Object, <[Optional]> MatchCase As Object,
                                <[Optional]> MatchByte As Object, <[Optional]> SearchFormat As Object,
                                <[Optional]> ReplaceFormat As Object) As Boolean Implements Range.Replace
            Dim pattern As Regex = Matcher(What, LookAt, MatchCase, True)
            Dim newText As String = Convert.ToString(Replacement, CultureInfo.InvariantCulture)
            For Each cell In UsedCells().ToList()
                Dim text As String = SearchText(cell, True)
                If pattern.IsMatch(text) Then
                    SetCell(cell, pattern.Replace(text, newText.Replace("$", "$$")))
                End If
            Next
            Return True
        End Function

        ' ---- AutoFilter, AutoFill --------------------------------------------------------------

        ' The first row is the header; Field counts columns from the range's first. Rows that fail a
        ' criterion are hidden (see WorksheetClass.Filter).
        Public Function AutoFilter(<[Optional]> Field As Object, <[Optional]> Criteria1 As Object,
                                   Optional [Operator] As XlAutoFilterOperator = XlAutoFilterOperator.xlAnd,
                                   Optional Criteria2 As Object = Nothing, Optional VisibleDropDown As Object = Nothing) As Object Implements Range.AutoFilter
            Dim field_ As Integer = If(IsMissing(Field), 0, Convert.ToInt32(Field))
            If field_ < 0 OrElse field_ > Column2 - Column1 + 1 Then
                Throw MethodFailed("AutoFilter method of Range class failed")
            End If
            _sheet.Filter(Me, field_, Criteria1, [Operator], Criteria2)
            Return True
        End Function

        ' Fills Destination, which holds this range at one of its ends, by the source's pattern.
        Public Function AutoFill(Destination As Range, Optional Type As XlAutoFillType = XlAutoFillType.xlFillDefault) As Object Implements Range.AutoFill
            Dim target As RangeClass = DirectCast(Destination, RangeClass)
            Dim down As Boolean = target.Column1 = Column1 AndAlso target.Column2 = Column2
            Dim across As Boolean = target.Row1 = Row1 AndAlso target.Row2 = Row2
            If Not (down OrElse across) OrElse target.Overlap(Me) Is Nothing OrElse target.Overlap(Me).Address <> Address Then
                Throw MethodFailed("AutoFill method of Range class failed")
            End If
            If down Then
                For c As Integer = Column1 To Column2
                    Fill(Enumerable.Range(Row1, Row2 - Row1 + 1).Select(Function(r) XL.Cell(r, c)).ToList(),
                         Enumerable.Range(target.Row1, target.Row2 - target.Row1 + 1).Select(Function(r) XL.Cell(r, c)).ToList(), Type)
                Next
            Else
                For r As Integer = Row1 To Row2
                    Fill(Enumerable.Range(Column1, Column2 - Column1 + 1).Select(Function(c) XL.Cell(r, c)).ToList(),
                         Enumerable.Range(target.Column1, target.Column2 - target.Column1 + 1).Select(Function(c) XL.Cell(r, c)).ToList(), Type)
                Next
            End If
            Return True
        End Function

        ' Numbers (and dates) continue their linear trend, a single number is copied (xlFillSeries
        ' counts on by 1), text ending in a number counts on, other text and formulas repeat (formulas
        ' with their relative references moved).
        Private Shared Sub Fill(source As List(Of IXLCell), target As List(Of IXLCell), type As XlAutoFillType)
            Dim offset As Integer = target.IndexOf(target.First(Function(c) c.Address.Equals(source(0).Address)))
            Dim numbers As Boolean = source.All(Function(c) Not c.HasFormula AndAlso (c.Value.IsNumber OrElse c.Value.IsDateTime))
            Dim first As Double = 0, [step] As Double = 0
            If numbers Then
                Dim values = source.Select(Function(c) If(c.Value.IsNumber, c.Value.GetNumber(), c.Value.GetDateTime().ToOADate())).ToList()
                first = values(0)
                If values.Count > 1 Then
                    [step] = (values(values.Count - 1) - values(0)) / (values.Count - 1)
                ElseIf type = XlAutoFillType.xlFillSeries OrElse source(0).Value.IsDateTime Then
                    [step] = 1
                End If
            End If
            For i As Integer = 0 To target.Count - 1
                Dim n As Integer = i - offset
                If n >= 0 AndAlso n < source.Count Then
                    Continue For
                End If
                Dim model As IXLCell = source(((n Mod source.Count) + source.Count) Mod source.Count)
                Dim cell As IXLCell = target(i)
                cell.Style = model.Style
                If model.HasFormula Then
                    cell.FormulaR1C1 = model.FormulaR1C1
                ElseIf numbers AndAlso source.Count = 1 AndAlso model.Value.IsDateTime Then
                    cell.Value = NextDate(model.Value.GetDateTime(), n, type)
                ElseIf numbers Then
                    Dim v As Double = first + [step] * n
                    If model.Value.IsDateTime Then
                        cell.Value = DateTime.FromOADate(v)
                    Else
                        cell.Value = v
                    End If
                ElseIf model.Value.IsText AndAlso Regex.IsMatch(model.Value.GetText(), "[0-9]+$") Then
                    Dim m As Match = Regex.Match(model.Value.GetText(), "^(.*?)([0-9]+)$")
                    Dim counted As Long = Long.Parse(m.Groups(2).Value) + CLng(Math.Floor(n / CDbl(source.Count)))
                    cell.Value = m.Groups(1).Value & counted
                Else
                    cell.Value = model.Value
                End If
            Next
        End Sub

        ' One date counted on n days, weekdays, months or years.
        Private Shared Function NextDate(value As DateTime, n As Integer, type As XlAutoFillType) As DateTime
            Select Case type
                Case XlAutoFillType.xlFillMonths
                    Return value.AddMonths(n)
                Case XlAutoFillType.xlFillYears
                    Return value.AddYears(n)
                Case XlAutoFillType.xlFillWeekdays
                    Dim d As DateTime = value
                    For i As Integer = 1 To Math.Abs(n)
                        Do
                            d = d.AddDays(Math.Sign(n))
                        Loop While d.DayOfWeek = DayOfWeek.Saturday OrElse d.DayOfWeek = DayOfWeek.Sunday
                    Next
                    Return d
                Case Else
                    Return value.AddDays(n)
            End Select
        End Function
    End Class

    ' Range.Font: reads the first cell, sets the whole range.
    <ClassInterface(ClassInterfaceType.None)>
    Public Class FontClass
        Implements Font

        Private ReadOnly _range As RangeClass

        Friend Sub New(range As RangeClass)
            _range = range
        End Sub

        Public Property Bold As Object Implements Font.Bold
            Get
                Return _range.FirstStyle().Font.Bold
            End Get
            Set(value As Object)
                _range.Style().Font.Bold = Convert.ToBoolean(value)
            End Set
        End Property

        Public Property Italic As Object Implements Font.Italic
            Get
                Return _range.FirstStyle().Font.Italic
            End Get
            Set(value As Object)
                _range.Style().Font.Italic = Convert.ToBoolean(value)
            End Set
        End Property

        Public Property Name As Object Implements Font.Name
            Get
                Return _range.FirstStyle().Font.FontName
            End Get
            Set(value As Object)
                _range.Style().Font.FontName = Convert.ToString(value)
            End Set
        End Property

        Public Property Size As Object Implements Font.Size
            Get
                Return _range.FirstStyle().Font.FontSize
            End Get
            Set(value As Object)
                Dim size As Double
                If Not Double.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, size) OrElse size < 1 OrElse size > 409 Then
                    Throw MethodFailed("Unable to set the Size property of the Font class")
                End If
                _range.Style().Font.FontSize = size
            End Set
        End Property

        ' Colors are Excel's BGR integers (ColorTranslator.ToOle).
        Public Property Color As Object Implements Font.Color
            Get
                Return ToBgr(_range.FirstStyle().Font.FontColor)
            End Get
            Set(value As Object)
                _range.Style().Font.FontColor = FromBgr(value)
            End Set
        End Property

        Friend Shared Function FromBgr(value As Object) As XLColor
            Dim bgr As Integer = Convert.ToInt32(value)
            Return XLColor.FromArgb(bgr And &HFF, (bgr >> 8) And &HFF, (bgr >> 16) And &HFF)
        End Function

        Friend Shared Function ToBgr(color As XLColor) As Double
            If color.ColorType <> XLColorType.Color Then
                Return 0
            End If
            Dim c = color.Color
            Return CDbl(c.R) + c.G * 256.0 + c.B * 65536.0
        End Function
    End Class

    ' Range.Interior: the solid fill color.
    <ClassInterface(ClassInterfaceType.None)>
    Public Class InteriorClass
        Implements Interior

        Private ReadOnly _range As RangeClass

        Friend Sub New(range As RangeClass)
            _range = range
        End Sub

        Public Property Color As Object Implements Interior.Color
            Get
                Return If(_range.FirstStyle().Fill.PatternType = XLFillPatternValues.None, 16777215.0,
                          FontClass.ToBgr(_range.FirstStyle().Fill.BackgroundColor))
            End Get
            Set(value As Object)
                Dim fill = _range.Style().Fill
                fill.PatternType = XLFillPatternValues.Solid
                fill.BackgroundColor = FontClass.FromBgr(value)
            End Set
        End Property
    End Class

End Namespace
