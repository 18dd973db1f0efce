namespace FenlaNia.Desktop.ViewModels;

/// <summary>Which control of a confirmation modal the view should focus next.</summary>
public enum ConfirmationFocusAction
{
    None,
    Continue,
    ReturnToInitialMenu
}

/// <summary>A focus request a confirmation modal hands to its view; the view resolves it once the control is found.</summary>
public sealed class ConfirmationFocusRequest(Func<bool> isOpen)
{
    public bool IsOpen => isOpen();

    public ConfirmationFocusAction FocusAction { get; private set; }

    public void Request(ConfirmationFocusAction action) => FocusAction = action;

    public void ResolveFocusRequest() => FocusAction = ConfirmationFocusAction.None;
}
