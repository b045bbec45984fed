using AudioConverterClient.ViewModel;
using System.Windows;

namespace AudioConverterClient
{
    /// <summary>
    /// The client's WPF application.
    /// </summary>
    public class App : Application
    {
        /// <summary>
        /// The view models of the client.
        /// </summary>
        public static ViewModelLocator Locator { get; } = new ViewModelLocator();
    }
}
