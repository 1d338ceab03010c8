/*
 * Shows a MahApps Metro window whose content is defined by its XAML markup.
 */
using MahApps.Metro.Controls;

namespace BoruSatisProgrami.Windows
{
    public partial class AboutWindow : MetroWindow
    {
        public AboutWindow()
        {
            InitializeComponent();
        }
    }
} 
