/*
 * The window that App starts: shows the model built from the settings and the files beside the
 * program, turns it while the left mouse button drags, and offers the settings window and the
 * cape, elytra and sneak switches on its right-click menu. Every change is saved at once.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

namespace McSkin3D
{
    public partial class MainWindow : Window
    {
        // The viewport's width at a scale of 1.
        private const double BaseWidth = 200;

        private static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        private static readonly string ConfigPath = Path.Combine(Folder, "config.json");

        private readonly MinecraftSkinRenderer _renderer = new MinecraftSkinRenderer();
        private readonly AppConfig _config = AppConfig.Load(ConfigPath);
        // AppConfig has no elytra field, so a chosen elytra file holds for this run only.
        private string _elytraPath = Path.Combine(Folder, "elytra.png");
        private SkinModel _skin;
        private double _lastMouseX;

        public MainWindow()
        {
            InitializeComponent();
            MenuCape.IsChecked = _config.ShowCape;
            MenuElytra.IsChecked = _config.ShowElytra;
            MenuSneak.IsChecked = _config.KeepSneak;
            BuildModel();
        }

        private void BuildModel()
        {
            // A name that is already a full path, as the file picker stores it, stays as it is.
            _skin = _renderer.LoadModel(
                Path.Combine(Folder, "skins", _config.SelectedSkinName),
                Path.Combine(Folder, "capes", _config.SelectedCapeName),
                _elytraPath);
            if (!_config.ShowCape) _skin.Visual.Children.Remove(_skin.CapeGroup);
            if (!_config.ShowElytra) _skin.Visual.Children.Remove(_skin.ElytraGroup);
            if (_config.KeepSneak)
            {
                // Upper body lowered and bent forward about the hips.
                _skin.SneakTranslate.OffsetY = -2;
                _skin.BodyBend.Angle = 30;
            }
            ModelVisual.Content = _skin.Visual;
        }

        private void SaveAndRebuild()
        {
            _config.Save(ConfigPath);
            BuildModel();
        }

        // The width follows the scale; the height is then the model's height on screen, which the
        // projection gives only for a laid-out viewport.
        private void FitToScale()
        {
            Viewport.Width = BaseWidth * _config.Scale;
            Viewport.UpdateLayout();
            Viewport.Height = ScreenSpaceCalculator.GetScreenHeight(ModelVisual, Viewport);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) => FitToScale();

        private void MenuToggle_Click(object sender, RoutedEventArgs e)
        {
            _config.ShowCape = MenuCape.IsChecked;
            _config.ShowElytra = MenuElytra.IsChecked;
            _config.KeepSneak = MenuSneak.IsChecked;
            SaveAndRebuild();
        }

        private void MenuSettings_Click(object sender, RoutedEventArgs e)
        {
            var settings = new SettingsWindow(_config.Scale)
            {
                Owner = this,
                OnScaleChanged = scale =>
                {
                    _config.Scale = scale;
                    _config.Save(ConfigPath);
                    FitToScale();
                },
                OnChangeSkin = () =>
                {
                    string path = PickPng();
                    if (path == null) return;
                    _config.SelectedSkinName = path;
                    SaveAndRebuild();
                },
                OnChangeCape = () =>
                {
                    string path = PickPng();
                    if (path == null) return;
                    _config.SelectedCapeName = path;
                    SaveAndRebuild();
                },
                OnChangeElytra = () =>
                {
                    string path = PickPng();
                    if (path == null) return;
                    _elytraPath = path;
                    BuildModel();
                }
            };
            settings.ShowDialog();
        }

        private static string PickPng()
        {
            var dialog = new OpenFileDialog { Filter = "Immagini PNG (*.png)|*.png" };
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }

        // Dragging turns the model a degree a pixel about its vertical axis.
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            _lastMouseX = e.GetPosition(this).X;
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (!IsMouseCaptured) return;
            double x = e.GetPosition(this).X;
            _skin.BodyYaw.Angle += x - _lastMouseX;
            _lastMouseX = x;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e) => ReleaseMouseCapture();
    }
}
