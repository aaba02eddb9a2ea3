/*
 * Holds the user's saved settings with their defaults, and reads and writes them as a JSON file.
 * Load gives back a default instance whenever the file cannot be read or parsed. Save overwrites
 * the file with every public property.
 */
using System.IO;
using System.Text.Json;

namespace McSkin3D
{
    /// <summary>
    /// 应用配置类
    /// </summary>
    public class AppConfig
    {
        // 窗口缩放
        public double Scale { get; set; } = 1.0;

        // 语言索引
        public int LangIndex { get; set; } = 0;

        // 是否显示披风
        public bool ShowCape { get; set; } = true;

        // 是否显示鞘翅
        public bool ShowElytra { get; set; } = false;

        // 潜行锁定
        public bool KeepSneak { get; set; } = false;

        // 当前选择的皮肤文件名
        public string SelectedSkinName { get; set; } = "default.png";

        // 当前选择的披风文件名
        public string SelectedCapeName { get; set; } = "1.png";

        // 语言
        public int Language { get; set; } = 1;

        public static AppConfig Load(string path)
        {
            try
            {
                // A JSON literal null deserializes to null, so the fallback still returns
                // defaults.
                return JsonSerializer.Deserialize<AppConfig>(File.ReadAllText(path)) ?? new AppConfig();
            }
            catch
            {
                // Any read or parse error, such as a missing file or malformed JSON, is swallowed
                // here.
                return new AppConfig();
            }
        }

        public void Save(string path)
        {
            // Unlike Load, this does not catch write or serialization errors.
            File.WriteAllText(path, JsonSerializer.Serialize(this));
        }
    }
}
