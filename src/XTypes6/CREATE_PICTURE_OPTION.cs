/*
 * Purposes for creating a picture; XProp passes CREATE_FOR_DETAILS to GfxFmt.CreatePicture in both
 * of its calls.
 */
namespace XTypes6
{
    public enum CREATE_PICTURE_OPTION : int
    {
        CREATE_NONE = 0,
        CREATE_FOR_PRINT = 1,
        CREATE_FOR_DETAILS = 2,
        CREATE_FOR_EXPORT = 3,
    }
}
