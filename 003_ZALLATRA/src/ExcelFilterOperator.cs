namespace ZALLATRA
{
    /// <summary>
    /// Every value is explicit and unique from 1 to 51. 0 is not a member, so an uninitialized
    /// field holds no valid operator.
    /// </summary>
    public enum ExcelFilterOperator
    {
        //Excel.XlAutoFilterOperator
        Equals = 1, Does_not_Equal = 2, Begins_with = 3, Ends_with = 4, Contains = 5, Does_not_Contain = 6, Does_not_begin_with = 7, Does_not_end_with = 8,
        /// <summary>
        /// Values 1 to 15 are the general operators. Date filters begin at After (16).
        /// </summary>
        Greater_Than = 9, Greater_Than_or_Equal_to = 10, Less_Than = 11, Less_Than_or_Equal_to = 12, Top_10 = 13, Above_Average = 14, Below_Average = 15,

        //Excel.XlAutoFilterOperator (Date Filters): See below
        After = 16,//1. Dynamic filter - used only within the test scripts, not passed to logic.
        //Tomorrow, Today, Yesterday, NextWeek..March can be used in condition parameter. Mapped to dynamic filters - do not change their positionn in the enum
        //date dynamic filters
        Tomorrow = 17,//2. Mapped to XlDynamicFilterCriteria - not passed to logic
        /// <summary>
        /// Today through Year_to_Date run 18 to 32, quarters 33 to 36, and January through December
        /// 37 to 48.
        /// </summary>
        Today = 18, Yesterday = 19, Next_Week = 20, This_Week = 21, Last_Week = 22, Next_Month = 23, This_Month = 24, Last_Month = 25, Next_Quarter = 26, This_Quarter = 27,
        Last_Quarter = 28, Next_Year = 29, This_Year = 30, Last_Year = 31, Year_to_Date = 32, Quarter_1 = 33, Quarter_2 = 34, Quarter_3 = 35, Quarter_4 = 36, January = 37,
        //3.Excel.XlAutoFilterOperator - Date Filters (after is already defined in Excel.XlAutoFilterOperator)
        February = 38, March = 39, April = 40, May = 41, June = 42, July = 43, August = 44,
        September = 45, October = 46, November = 47, December = 48,
        //4. Dynamic Filters that were shown for dates in Excel 2010 - the user input should correspond to the below
        is_After_or_Equal_to = 49, is_Before = 50, Is_Before_or_Equal_to = 51
    }
}
