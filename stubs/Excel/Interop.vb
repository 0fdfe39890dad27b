' Stand-in for Microsoft Excel's interop assembly (Microsoft.Office.Interop.Excel): the object-model
' interfaces the agent calls, with the members it uses, in the shape of the Excel primary interop
' assembly: ComImport interfaces with the Excel IIDs; VARIANT parameters as [Optional] Object, so an
' omitted argument arrives as Type.Missing (after a parameter with a default value, such as
' ReferenceStyle = xlA1, VB needs a default, so those default to Nothing; the stand-in treats Missing
' and Nothing alike); parameterized properties (Range.Address, Range.Item, Worksheet.Range, ...);
' VARIANT results marked <Dynamic> on the property and on its getter's return value, so C# types them
' dynamic as it does when it embeds the real PIA. This file is VB because C# source cannot declare
' such indexed properties; the C# agent calls them on these interfaces read from metadata
' (ws.Range["A1","B2"], r.Address[..], r[1, 2], Cells.Item[..], r.get_Address(..)).
'
' AppEvents_Event (with its delegates), AutoFilter, Font, Interior, ListObject, ListObjects and
' Protection are the agent's own O16Excel.cs, compiled by O16/ExcelO16.csproj (see Excel.vbproj).
' `new Application()` creates ApplicationClass (ApplicationClass.vb) through CoClass.
Imports System.Runtime.CompilerServices
Imports System.Runtime.InteropServices

Namespace Global.Microsoft.Office.Interop.Excel

    <ComImport, Guid("000208D5-0000-0000-C000-000000000046"), CoClass(GetType(ApplicationClass))>
    Public Interface Application
        Inherits AppEvents_Event

        ReadOnly Property Workbooks As Workbooks
        ReadOnly Property ActiveCell As Range
        <Dynamic> ReadOnly Property ActiveSheet As <Dynamic> Object
        ReadOnly Property ActiveWindow As Window
        Property AskToUpdateLinks As Boolean
        Property DisplayAlerts As Boolean
        Property Visible As Boolean
        ReadOnly Property Hwnd As Integer
        Property WindowState As XlWindowState

        Function Intersect(Arg1 As Range, Arg2 As Range,
                           <[Optional]> Arg3 As Object, <[Optional]> Arg4 As Object, <[Optional]> Arg5 As Object,
                           <[Optional]> Arg6 As Object, <[Optional]> Arg7 As Object, <[Optional]> Arg8 As Object,
                           <[Optional]> Arg9 As Object, <[Optional]> Arg10 As Object, <[Optional]> Arg11 As Object,
                           <[Optional]> Arg12 As Object, <[Optional]> Arg13 As Object, <[Optional]> Arg14 As Object,
                           <[Optional]> Arg15 As Object, <[Optional]> Arg16 As Object, <[Optional]> Arg17 As Object,
                           <[Optional]> Arg18 As Object, <[Optional]> Arg19 As Object, <[Optional]> Arg20 As Object,
                           <[Optional]> Arg21 As Object, <[Optional]> Arg22 As Object, <[Optional]> Arg23 As Object,
                           <[Optional]> Arg24 As Object, <[Optional]> Arg25 As Object, <[Optional]> Arg26 As Object,
                           <[Optional]> Arg27 As Object, <[Optional]> Arg28 As Object, <[Optional]> Arg29 As Object,
                           <[Optional]> Arg30 As Object) As Range
        Function Run(<[Optional]> Macro As Object,
                      <[Optional]> Arg1 As Object, <[Optional]> Arg2 As Object, <[Optional]> Arg3 As Object,
                      <[Optional]> Arg4 As Object, <[Optional]> Arg5 As Object, <[Optional]> Arg6 As Object,
                      <[Optional]> Arg7 As Object, <[Optional]> Arg8 As Object, <[Optional]> Arg9 As Object,
                      <[Optional]> Arg10 As Object, <[Optional]> Arg11 As Object, <[Optional]> Arg12 As Object,
                      <[Optional]> Arg13 As Object, <[Optional]> Arg14 As Object, <[Optional]> Arg15 As Object,
                      <[Optional]> Arg16 As Object, <[Optional]> Arg17 As Object, <[Optional]> Arg18 As Object,
                      <[Optional]> Arg19 As Object, <[Optional]> Arg20 As Object, <[Optional]> Arg21 As Object,
                      <[Optional]> Arg22 As Object, <[Optional]> Arg23 As Object, <[Optional]> Arg24 As Object,
                      <[Optional]> Arg25 As Object, <[Optional]> Arg26 As Object, <[Optional]> Arg27 As Object,
                      <[Optional]> Arg28 As Object, <[Optional]> Arg29 As Object, <[Optional]> Arg30 As Object) As <Dynamic> Object
        Sub Quit()
    End Interface

    <ComImport, Guid("000208DB-0000-0000-C000-000000000046")>
    Public Interface Workbooks
        Function Add() As Workbook
        Function Open(Filename As String, <[Optional]> UpdateLinks As Object, <[Optional]> [ReadOnly] As Object,
                      <[Optional]> Format As Object, <[Optional]> Password As Object,
                      <[Optional]> WriteResPassword As Object, <[Optional]> IgnoreReadOnlyRecommended As Object,
                      <[Optional]> Origin As Object, <[Optional]> Delimiter As Object, <[Optional]> Editable As Object,
                      <[Optional]> Notify As Object, <[Optional]> Converter As Object, <[Optional]> AddToMru As Object,
                      <[Optional]> Local As Object, <[Optional]> CorruptLoad As Object) As Workbook
    End Interface

    <ComImport, Guid("000208DA-0000-0000-C000-000000000046")>
    Public Interface Workbook
        ReadOnly Property Worksheets As Sheets
        <Dynamic> ReadOnly Property ActiveSheet As <Dynamic> Object
        Property Author As String
        ReadOnly Property Name As String
        ReadOnly Property Path As String
        ReadOnly Property [ReadOnly] As Boolean

        Sub Close(<[Optional]> SaveChanges As Object, <[Optional]> Filename As Object, <[Optional]> RouteWorkbook As Object)
        Sub Save()
        Sub SaveAs(<[Optional]> Filename As Object, <[Optional]> FileFormat As Object, <[Optional]> Password As Object,
                   <[Optional]> WriteResPassword As Object, <[Optional]> ReadOnlyRecommended As Object,
                   <[Optional]> CreateBackup As Object,
                   Optional AccessMode As XlSaveAsAccessMode = XlSaveAsAccessMode.xlNoChange,
                   Optional ConflictResolution As Object = Nothing, Optional AddToMru As Object = Nothing,
                   Optional TextCodepage As Object = Nothing, Optional TextVisualLayout As Object = Nothing,
                   Optional Local As Object = Nothing)
        Sub Unprotect(<[Optional]> Password As Object)
    End Interface

    <ComImport, Guid("000208D7-0000-0000-C000-000000000046")>
    Public Interface Sheets
        Inherits IEnumerable

        <Dynamic> Default ReadOnly Property _Default(Index As Object) As <Dynamic> Object
        ReadOnly Property Count As Integer

        Function Add(<[Optional]> Before As Object, <[Optional]> After As Object, <[Optional]> Count As Object) As <Dynamic> Object
    End Interface

    <ComImport, Guid("000208D8-0000-0000-C000-000000000046")>
    Public Interface Worksheet
        Property Name As String
        Property AutoFilterMode As Boolean
        ReadOnly Property Cells As Range
        ReadOnly Property Columns As Range
        ReadOnly Property Rows As Range
        ReadOnly Property Range(Cell1 As Object, <[Optional]> Cell2 As Object) As Range
        ReadOnly Property ListObjects As ListObjects
        ReadOnly Property ProtectContents As Boolean
        ReadOnly Property Protection As Protection

        Sub Activate()
        Sub Delete()
        Sub Unprotect(<[Optional]> Password As Object)
    End Interface

    <ComImport, Guid("00020846-0000-0000-C000-000000000046")>
    Public Interface Range
        Inherits IEnumerable

        <Dynamic> Default Property _Default(<[Optional]> RowIndex As Object, <[Optional]> ColumnIndex As Object) As <Dynamic> Object
        <Dynamic> Property Item(RowIndex As Object, <[Optional]> ColumnIndex As Object) As <Dynamic> Object
        ReadOnly Property Address(<[Optional]> RowAbsolute As Object, <[Optional]> ColumnAbsolute As Object,
                                  Optional ReferenceStyle As XlReferenceStyle = XlReferenceStyle.xlA1,
                                  Optional External As Object = Nothing, Optional RelativeTo As Object = Nothing) As String
        ReadOnly Property Cells As Range
        ReadOnly Property Rows As Range
        ReadOnly Property Columns As Range
        ReadOnly Property EntireRow As Range
        ReadOnly Property EntireColumn As Range
        ReadOnly Property Row As Integer
        ReadOnly Property Column As Integer
        ReadOnly Property Worksheet As Worksheet
        ReadOnly Property Font As Font
        ReadOnly Property Interior As Interior
        <Dynamic> Property Value(<[Optional]> RangeValueDataType As Object) As <Dynamic> Object
        <Dynamic> Property Value2 As <Dynamic> Object
        <Dynamic> ReadOnly Property Text As <Dynamic> Object
        <Dynamic> Property Hidden As <Dynamic> Object
        <Dynamic> Property HorizontalAlignment As <Dynamic> Object
        <Dynamic> Property VerticalAlignment As <Dynamic> Object
        <Dynamic> Property NumberFormat As <Dynamic> Object
        <Dynamic> Property NumberFormatLocal As <Dynamic> Object
        <Dynamic> Property WrapText As <Dynamic> Object

        Function AutoFilter(<[Optional]> Field As Object, <[Optional]> Criteria1 As Object,
                            Optional [Operator] As XlAutoFilterOperator = XlAutoFilterOperator.xlAnd,
                            Optional Criteria2 As Object = Nothing, Optional VisibleDropDown As Object = Nothing) As <Dynamic> Object
        Function AutoFill(Destination As Range, Optional Type As XlAutoFillType = XlAutoFillType.xlFillDefault) As <Dynamic> Object
        Function AutoFit() As <Dynamic> Object
        Function Delete(<[Optional]> Shift As Object) As <Dynamic> Object
        Function Insert(<[Optional]> Shift As Object, <[Optional]> CopyOrigin As Object) As <Dynamic> Object
        Function Find(What As Object, <[Optional]> After As Object, <[Optional]> LookIn As Object,
                      <[Optional]> LookAt As Object, <[Optional]> SearchOrder As Object,
                      Optional SearchDirection As XlSearchDirection = XlSearchDirection.xlNext,
                      Optional MatchCase As Object = Nothing, Optional MatchByte As Object = Nothing,
                      Optional SearchFormat As Object = Nothing) As Range
        Function FindNext(<[Optional]> After As Object) As Range
        Function Replace(What As Object, Replacement As Object, <[Optional]> LookAt As Object,
                         <[Optional]> SearchOrder As Object, <[Optional]> MatchCase As Object,
                         <[Optional]> MatchByte As Object, <[Optional]> SearchFormat As Object,
                         <[Optional]> ReplaceFormat As Object) As Boolean
    End Interface

    ' Application.ActiveWindow; the agent only tests it against null.
    <ComImport, Guid("00020893-0000-0000-C000-000000000046")>
    Public Interface Window
    End Interface

End Namespace
