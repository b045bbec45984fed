namespace AudioConverterClient.ViewModel
{
    /// <summary>
    /// Holds the view models that the views bind to.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// Created once with the locator and never replaced, so every binding to Main shares this
        /// instance.
        /// </summary>
        public MainViewModel Main { get; } = new MainViewModel();
    }
}
