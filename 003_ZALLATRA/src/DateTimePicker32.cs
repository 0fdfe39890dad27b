/*
 * Win32 date picker message IDs, built from the 0x1000 base, plus flags marking a valid or an
 * empty date.
 */
using System;
using System.Drawing.Imaging;


namespace ZALLATRA
{
    static class DateTimePicker32Messages
    {
        public const UInt32 DTM_GETSYSTEMTIME = 0x1000 + 1;
        public const UInt32 DTM_SETSYSTEMTIME = 0x1000 + 2;
    }

    static class DateTimePicker32Constants
    {
        //values 0 and 1 must fit into DWORD size 
        public const UInt32 GDT_VALID = 0;
        public const UInt32 GDT_NONE = 1;
    }

}
