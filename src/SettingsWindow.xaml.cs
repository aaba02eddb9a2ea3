/*
 * Relays user actions to the window's owner: slider moves report the new scale, and each file
 * button fires its own callback, so this window loads nothing itself.
 */
using System;
using System.Windows;

namespace McSkin3D
{
    public partial class SettingsWindow : Window
    {
        public Action<double> OnScaleChanged;
        public Action OnChangeSkin;
        public Action OnChangeCape;
        public Action OnChangeElytra;

        public SettingsWindow(double currentScale)
        {
            InitializeComponent();
            // Slider clamps to 0.1–3, so a scale of 5 shows as 3; the resulting ValueChanged finds
            // no callback yet, so the owner is not notified.
            ScaleSlider.Value = currentScale;
        }

        private void ScaleSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            OnScaleChanged?.Invoke(ScaleSlider.Value);
        }

        private void BtnSkin_Click(object sender, RoutedEventArgs e)
        {
            OnChangeSkin?.Invoke();
        }

        private void BtnCape_Click(object sender, RoutedEventArgs e)
        {
            OnChangeCape?.Invoke();
        }

        private void BtnElytra_Click(object sender, RoutedEventArgs e)
        {
            OnChangeElytra?.Invoke();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
    }
}
