/*
 * Holds references to the WPF 3D model groups and rotation and translation transforms of a skin
 * model. Callers pose it or hide parts by changing these objects after it is built. It only stores
 * them and builds or animates nothing itself.
 */
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace McSkin3D
{
    public class SkinModel
    {
        /// <summary>
        /// Every property starts null because none has an initializer and there is no constructor,
        /// so the model must be filled in before use.
        /// </summary>
        public Model3DGroup Visual { get; set; }
        public Model3DGroup CapeGroup { get; set; } // 披风独立组，方便控制显隐
        public Model3DGroup ElytraGroup { get; set; }
        public Model3DGroup OutlineGroup { get; set; } // 轮廓组

        public AxisAngleRotation3D HeadYaw { get; set; }
        public AxisAngleRotation3D HeadPitch { get; set; }
        public AxisAngleRotation3D BodyYaw { get; set; }

        public AxisAngleRotation3D CapeRotate { get; set; }
        public AxisAngleRotation3D RightArmRotate { get; set; }
        public AxisAngleRotation3D LeftArmRotate { get; set; }

        // Y轴位移 (潜行用)
        public TranslateTransform3D UpperBodyTranslate { get; set; }
        public TranslateTransform3D SneakTranslate { get; set; }

        // 弯腰用的 X 轴旋转
        public AxisAngleRotation3D BodyBend { get; set; }

        public AxisAngleRotation3D RightArmRotateZ { get; set; }
        public AxisAngleRotation3D LeftArmRotateZ { get; set; }
        public AxisAngleRotation3D BodySwingRotate { get; set; }

    }
}
