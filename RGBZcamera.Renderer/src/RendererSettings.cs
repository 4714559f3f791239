/*
 * Holds a config reader and the on/off switches for rendering; the constructor fills in defaults,
 * which callers can overwrite through the public setters.
 */
using RGBZcamera.Library.Config;

namespace RGBZcamera.Renderer
{
    public class RendererSettings
    {
        public bool Loop { get; set; }
        public bool ToCache { get; set; }
        public bool FromCache { get; set; }
        public bool SaveRenderings { get; set; }
        public bool DisplayRenderings { get; set; }
        public bool DisplayDebugOutputs { get; set; }
        public ConfigReader Config { get; set; }

        public RendererSettings(ConfigReader config)
        {
            Config = config;
            // By default it loops and shows renderings, while both cache switches, saving and
            // debug output start off.
            Loop = true;
            ToCache = false;
            FromCache = false;
            SaveRenderings = false;
            DisplayRenderings = true;
            DisplayDebugOutputs = false;
        }
    }
}
