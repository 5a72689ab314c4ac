/*
 * Shared types for the POS dialogs. They hold the placement choices read by
 * DialogManager.PositionForm, where Default keeps the form's own coordinate, and the interfaces
 * for text entry, flashing and keypad typing.
 */
namespace Galsabex.Payments.VTS.R100.Client.POSLib32.Forms.Management
{
    public enum HorizontalLocation
    {
        Left, Center, Right, Default
    }

    public enum VerticalLocation
    {
        Top, Center, Bottom, Default
    }

    public interface ITextInput
    {
        bool Focus();
        void Activate();
        void Deactivate();
        string Text { get; set; }
        void AddText(string text);
        /// <summary>
        /// Unlike ITextController.DeleteChar, this returns a bool.
        /// </summary>
        bool DeleteChar();
        int MaxLength { get; }
        bool IsNumericOnly { get; }
    }

    internal interface IFlashable
    {
        void StartFlash();
        void EndFlash();
    }

    /// <summary>
    /// For informing a text entry that some text is available
    /// </summary>
    internal interface ITextController
    {
        /// <summary>
        /// DialogManager's controller drops text that would exceed the box's MaxLength.
        /// </summary>
        void AddText(string text);
        void DeleteChar();
        void ExecuteKeyboard();
    }
}
