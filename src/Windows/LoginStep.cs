namespace VELSAZO.Editor.Windows
{
    /// <summary>
    /// The panel that LoginWindow shows: phone code, QR code, or binding a phone to a QR sign-in.
    /// </summary>
    public enum LoginStep
    {
        Tel,
        Wechat,
        BindTel
    }
}
