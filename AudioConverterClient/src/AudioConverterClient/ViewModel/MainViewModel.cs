using System.ComponentModel;

namespace AudioConverterClient.ViewModel
{
    /// <summary>
    /// View model of the main window.
    /// </summary>
    public class MainViewModel : INotifyPropertyChanged
    {
        private double m_horizontalOffset;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Horizontal offset of the pop up message.
        /// </summary>
        public double HorizontalOffset
        {
            get { return m_horizontalOffset; }
            set
            {
                // Exact double comparison. An unchanged value raises no PropertyChanged, so
                // bindings aren't refreshed for nothing.
                if (m_horizontalOffset == value)
                    return;
                m_horizontalOffset = value;
                // The null check covers the time before any view has subscribed.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HorizontalOffset)));
            }
        }
    }
}
