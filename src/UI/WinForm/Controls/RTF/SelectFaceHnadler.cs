/*
 * Declares the handler signature for events that pass SelectFaceArgs.
 */
namespace Framework.UI.WinForm.Controls.RTF
{
    public delegate void SelectFaceHnadler(object sender, SelectFaceArgs e);
}
