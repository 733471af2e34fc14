namespace lanreTor.ViewModels
{
    /// <summary>
    /// Page binding context of the serial form; the serial's fields are bound to the item itself
    /// (SerialFormPage.ReadData sets ItemFrame.BindingContext).
    /// </summary>
    public class SerialFormViewModel : BaseViewModel
    {
    }
}
