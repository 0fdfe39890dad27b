' Stand-in for Microsoft Excel's interop assembly: the Xl* enumerations the agent uses.
' Values are those of the documented Excel object model (Office VBA reference); only the members the
' agent's code names are declared.
Namespace Global.Microsoft.Office.Interop.Excel

    Public Enum XlAutoFillType
        xlFillDefault = 0
        xlFillSeries = 2
        xlFillDays = 5
        xlFillWeekdays = 6
        xlFillMonths = 7
        xlFillYears = 8
    End Enum

    Public Enum XlAutoFilterOperator
        xlAnd = 1
        xlOr = 2
        xlTop10Items = 3
        xlFilterValues = 7
        xlFilterDynamic = 11
    End Enum

    Public Enum XlDeleteShiftDirection
        xlShiftToLeft = -4159
        xlShiftUp = -4162
    End Enum

    Public Enum XlFileFormat
        xlCSV = 6
        xlOpenXMLWorkbook = 51
        xlOpenXMLWorkbookMacroEnabled = 52
        xlExcel8 = 56
    End Enum

    Public Enum XlFindLookIn
        xlFormulas = -4123
        xlValues = -4163
    End Enum

    Public Enum XlHAlign
        xlHAlignGeneral = 1
        xlHAlignCenter = -4108
        xlHAlignLeft = -4131
        xlHAlignRight = -4152
    End Enum

    Public Enum XlVAlign
        xlVAlignBottom = -4107
        xlVAlignCenter = -4108
        xlVAlignTop = -4160
    End Enum

    Public Enum XlInsertFormatOrigin
        xlFormatFromRightOrBelow = 1
    End Enum

    Public Enum XlInsertShiftDirection
        xlShiftDown = -4121
        xlShiftToRight = -4161
    End Enum

    Public Enum XlLookAt
        xlWhole = 1
        xlPart = 2
    End Enum

    Public Enum XlReferenceStyle
        xlA1 = 1
    End Enum

    Public Enum XlSaveAsAccessMode
        xlNoChange = 1
    End Enum

    Public Enum XlSaveConflictResolution
        xlLocalSessionChanges = 2
    End Enum

    Public Enum XlSearchDirection
        xlNext = 1
        xlPrevious = 2
    End Enum

    Public Enum XlSearchOrder
        xlByRows = 1
        xlByColumns = 2
    End Enum

    Public Enum XlWindowState
        xlMaximized = -4137
    End Enum

    ' All 34 members, with the object model's own spelling xlFilterAllDatesInPeriodFebruray.
    Public Enum XlDynamicFilterCriteria
        xlFilterToday = 1
        xlFilterYesterday = 2
        xlFilterTomorrow = 3
        xlFilterThisWeek = 4
        xlFilterLastWeek = 5
        xlFilterNextWeek = 6
        xlFilterThisMonth = 7
        xlFilterLastMonth = 8
        xlFilterNextMonth = 9
        xlFilterThisQuarter = 10
        xlFilterLastQuarter = 11
        xlFilterNextQuarter = 12
        xlFilterThisYear = 13
        xlFilterLastYear = 14
        xlFilterNextYear = 15
        xlFilterYearToDate = 16
        xlFilterAllDatesInPeriodQuarter1 = 17
        xlFilterAllDatesInPeriodQuarter2 = 18
        xlFilterAllDatesInPeriodQuarter3 = 19
        xlFilterAllDatesInPeriodQuarter4 = 20
        xlFilterAllDatesInPeriodJanuary = 21
        xlFilterAllDatesInPeriodFebruray = 22
        xlFilterAllDatesInPeriodMarch = 23
        xlFilterAllDatesInPeriodApril = 24
        xlFilterAllDatesInPeriodMay = 25
        xlFilterAllDatesInPeriodJune = 26
        xlFilterAllDatesInPeriodJuly = 27
        xlFilterAllDatesInPeriodAugust = 28
        xlFilterAllDatesInPeriodSeptember = 29
        xlFilterAllDatesInPeriodOctober = 30
        xlFilterAllDatesInPeriodNovember = 31
        xlFilterAllDatesInPeriodDecember = 32
        xlFilterAboveAverage = 33
        xlFilterBelowAverage = 34
    End Enum

End Namespace
