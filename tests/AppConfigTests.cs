/*
 * Checks that AppConfig keeps every field through Save then Load, and that Load gives defaults
 * when the file is absent or unreadable. Each test works on its own temporary file, which Dispose
 * removes afterwards.
 */
using System;
using System.IO;
using Xunit;

namespace McSkin3D.Tests
{
    public class AppConfigTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new class instance for each test, so the Guid gives every test a separate
        /// file.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");

        /// <summary>
        /// File.Delete raises no error for a missing file, as after MissingFileGivesDefaults.
        /// </summary>
        public void Dispose() => File.Delete(_path);

        [Fact]
        public void SavedChangesLoadBack()
        {
            var config = new AppConfig
            {
                Scale = 2.5,
                LangIndex = 3,
                ShowCape = false,
                ShowElytra = true,
                KeepSneak = true,
                SelectedSkinName = "steve.png",
                SelectedCapeName = "red.png",
                Language = 4
            };
            config.Save(_path);

            var loaded = AppConfig.Load(_path);

            Assert.Equal(2.5, loaded.Scale);
            Assert.Equal(3, loaded.LangIndex);
            Assert.False(loaded.ShowCape);
            Assert.True(loaded.ShowElytra);
            Assert.True(loaded.KeepSneak);
            Assert.Equal("steve.png", loaded.SelectedSkinName);
            Assert.Equal("red.png", loaded.SelectedCapeName);
            Assert.Equal(4, loaded.Language);
        }

        [Fact]
        public void MissingFileGivesDefaults()
        {
            AssertDefaults(AppConfig.Load(_path));
        }

        [Fact]
        public void BrokenJsonGivesDefaults()
        {
            // The JSON stops after a comma, so parsing fails and the 2.5 must not reach the
            // result.
            File.WriteAllText(_path, "{ \"Scale\": 2.5, ");
            AssertDefaults(AppConfig.Load(_path));
        }

        private static void AssertDefaults(AppConfig config)
        {
            Assert.Equal(1.0, config.Scale);
            Assert.True(config.ShowCape);
            Assert.Equal("default.png", config.SelectedSkinName);
        }
    }
}
