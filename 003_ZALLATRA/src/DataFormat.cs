/*
 * Cell data format choices, from sheetDefault and general through custom.
 */
namespace ZALLATRA;

public enum DataFormat
{
    sheetDefault,
    general,
    number,
    date,
    time,
    percentage,
    currency,
    text,
    custom
}
