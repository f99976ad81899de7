/// <summary>
/// Style bits for a field. The low four bits, under XRFS_TYPE_MASK, select a text kind: zero is
/// plain and one is multiline. The higher bits are independent options.
/// </summary>
public enum PROPSTYLE
{
    XRFS_ALLOW_EDIT = 0x1000,
    XRFS_AUTO_CREATE_FIELDS = 0x2000,
    XRFS_WORDBREAK = 0x4000,
    XRFS_DISPLAY_COLUMN = 0x8000,
    XRFS_SAVE_BUTTON = 0x100,
    XRFS_HIDE_DETAILS = 0x200,
    XRFS_LAUNCH_BUTTON = 0x400,
    XRFS_HEADER = 0x800,
    XRFS_SAVE_BUTTONX = 0x10,
    XRFS_LAUNCH_BUTTONX = 0x20,
    XRFS_FILE_NAME = 0x40,
    XRFS_TYPE_MASK = 0xf,
    XRFS_TEXT = 0,
    XRFS_MULTILINE_TEXT = 1
}
