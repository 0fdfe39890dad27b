/*
 * The regular, semibold and bold weights of the Lato font.
 */
namespace ZALLATRA
{
    public enum LatoFontStyle
    {        
        Regular,
        SemiBold,
        Bold

    }
}
