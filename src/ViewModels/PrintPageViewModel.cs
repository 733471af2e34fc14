namespace lanreTor.ViewModels
{
    /// <summary>
    /// Binding context the printing pages set first, before their own view model replaces it.
    /// </summary>
    public class PrintPageViewModel : BaseViewModel
    {
    }
}
