' Stand-in for Microsoft Excel's interop assembly: ApplicationClass, the managed class that
' `new Application()` creates (Application's CoClass) in place of Excel's COM server. It has no window
' and no process: it holds its workbooks in memory (Workbooks.vb) and opens and saves them with
' ClosedXML. It runs no VBA: Run fails for every macro as Excel does for one it cannot find or run
' ("Cannot run the macro '<name>'...", 0x800A03EC).
Imports System.Runtime.InteropServices

Namespace Global.Microsoft.Office.Interop.Excel

    <ClassInterface(ClassInterfaceType.None)>
    Public Class ApplicationClass
        Implements Application

        ' xlNormal, Excel's state for a new window.
        Private Const xlNormal As Integer = -4143

        Private ReadOnly _workbooks As WorkbooksClass
        Private _askToUpdateLinks As Boolean = True
        Private _displayAlerts As Boolean = True
        Private _visible As Boolean
        Private _windowState As XlWindowState = CType(xlNormal, XlWindowState)

        Public Event SheetActivate As AppEvents_SheetActivateEventHandler Implements AppEvents_Event.SheetActivate
        Public Event SheetSelectionChange As AppEvents_SheetSelectionChangeEventHandler Implements AppEvents_Event.SheetSelectionChange

        Public Sub New()
            _workbooks = New WorkbooksClass(Me)
        End Sub

        Friend ReadOnly Property OpenWorkbooks As WorkbooksClass
            Get
                Return _workbooks
            End Get
        End Property

        ' The workbook opened, added or activated last; Nothing when none is open.
        Friend Property ActiveWorkbook As WorkbookClass

        Friend Sub OnSheetActivate(sheet As WorksheetClass)
            RaiseEvent SheetActivate(sheet)
        End Sub

        Public ReadOnly Property Workbooks As Workbooks Implements Application.Workbooks
            Get
                Return _workbooks
            End Get
        End Property

        Public ReadOnly Property ActiveCell As Range Implements Application.ActiveCell
            Get
                Dim sheet As WorksheetClass = ActiveWorkbook?.Sheets.Active
                If sheet Is Nothing Then
                    Return Nothing
                End If
                Dim cell = sheet.XL.ActiveCell
                If cell Is Nothing Then
                    Return New RangeClass(sheet, 1, 1, 1, 1)
                End If
                Return New RangeClass(sheet, cell.Address.RowNumber, cell.Address.ColumnNumber,
                                      cell.Address.RowNumber, cell.Address.ColumnNumber)
            End Get
        End Property

        Public ReadOnly Property ActiveSheet As Object Implements Application.ActiveSheet
            Get
                Return ActiveWorkbook?.ActiveSheet
            End Get
        End Property

        ' Each open workbook has a window, shown or not; without a workbook there is none.
        Public ReadOnly Property ActiveWindow As Window Implements Application.ActiveWindow
            Get
                Return ActiveWorkbook?.Window
            End Get
        End Property

        Public Property AskToUpdateLinks As Boolean Implements Application.AskToUpdateLinks
            Get
                Return _askToUpdateLinks
            End Get
            Set(value As Boolean)
                _askToUpdateLinks = value
            End Set
        End Property

        Public Property DisplayAlerts As Boolean Implements Application.DisplayAlerts
            Get
                Return _displayAlerts
            End Get
            Set(value As Boolean)
                _displayAlerts = value
            End Set
        End Property

        Public Property Visible As Boolean Implements Application.Visible
            Get
                Return _visible
            End Get
            Set(value As Boolean)
                _visible = value
            End Set
        End Property

        ' The stand-in has no top-level window.
        Public ReadOnly Property Hwnd As Integer Implements Application.Hwnd
            Get
                Return 0
            End Get
        End Property

        Public Property WindowState As XlWindowState Implements Application.WindowState
            Get
                Return _windowState
            End Get
            Set(value As XlWindowState)
                _windowState = value
            End Set
        End Property

        Public Function Intersect(Arg1 As Range, Arg2 As Range,
                                  <[Optional]> Arg3 As Object, <[Optional]> Arg4 As Object, <[Optional]> Arg5 As Object,
                                  <[Optional]> Arg6 As Object, <[Optional]> Arg7 As Object, <[Optional]> Arg8 As Object,
                                  <[Optional]> Arg9 As Object, <[Optional]> Arg10 As Object, <[Optional]> Arg11 As Object,
                                  <[Optional]> Arg12 As Object, <[Optional]> Arg13 As Object, <[Optional]> Arg14 As Object,
                                  <[Optional]> Arg15 As Object, <[Optional]> Arg16 As Object, <[Optional]> Arg17 As Object,
                                  <[Optional]> Arg18 As Object, <[Optional]> Arg19 As Object, <[Optional]> Arg20 As Object,
                                  <[Optional]> Arg21 As Object, <[Optional]> Arg22 As Object, <[Optional]> Arg23 As Object,
                                  <[Optional]> Arg24 As Object, <[Optional]> Arg25 As Object, <[Optional]> Arg26 As Object,
                                  <[Optional]> Arg27 As Object, <[Optional]> Arg28 As Object, <[Optional]> Arg29 As Object,
                                  <[Optional]> Arg30 As Object) As Range Implements Application.Intersect
            Return DirectCast(Arg1, RangeClass).Overlap(DirectCast(Arg2, RangeClass))
        End Function

        ' The stand-in runs no VBA, so every macro fails as one Excel cannot find or run.
        Public Function Run(<[Optional]> Macro As Object,
                            <[Optional]> Arg1 As Object, <[Optional]> Arg2 As Object, <[Optional]> Arg3 As Object,
                            <[Optional]> Arg4 As Object, <[Optional]> Arg5 As Object, <[Optional]> Arg6 As Object,
                            <[Optional]> Arg7 As Object, <[Optional]> Arg8 As Object, <[Optional]> Arg9 As Object,
                            <[Optional]> Arg10 As Object, <[Optional]> Arg11 As Object, <[Optional]> Arg12 As Object,
                            <[Optional]> Arg13 As Object, <[Optional]> Arg14 As Object, <[Optional]> Arg15 As Object,
                            <[Optional]> Arg16 As Object, <[Optional]> Arg17 As Object, <[Optional]> Arg18 As Object,
                            <[Optional]> Arg19 As Object, <[Optional]> Arg20 As Object, <[Optional]> Arg21 As Object,
                            <[Optional]> Arg22 As Object, <[Optional]> Arg23 As Object, <[Optional]> Arg24 As Object,
                            <[Optional]> Arg25 As Object, <[Optional]> Arg26 As Object, <[Optional]> Arg27 As Object,
                            <[Optional]> Arg28 As Object, <[Optional]> Arg29 As Object, <[Optional]> Arg30 As Object) As Object Implements Application.Run
            Throw MethodFailed("Cannot run the macro '" & Convert.ToString(Macro) & "'. The macro may not be available in this workbook or all macros may be disabled.")
        End Function

        ' Closes every workbook without saving, as Excel does when alerts are off.
        Public Sub Quit() Implements Application.Quit
            _workbooks.CloseAll()
        End Sub
    End Class

    ' Application.ActiveWindow of a workbook.
    <ClassInterface(ClassInterfaceType.None)>
    Public Class WindowClass
        Implements Window
    End Class

End Namespace
