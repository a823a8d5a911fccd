/*
 * Turns a material's colour properties into a WPF material group for display: the diffuse and
 * specular layers share the material's opacity, specular power comes from Shininess, and the
 * ambient colour becomes a separate AmbientLight. The static conversions map between double arrays
 * scaled 0 to 1 and byte colours, and ColorPropertyModel uses them too. Detach only drops the
 * material reference, after which Name shows the null label.
 */
using System.Windows.Media;
using System.Windows.Media.Media3D;
using TelveVo.Radical.Properties;

namespace TelveVo.Radical.Properties
{
    internal class MaterialModel
    {
        private MaterialGroup materialGroup;
        private vcCOM.IvcMaterial material;
        /// <summary>
        /// Stays null when the model is built without a material.
        /// </summary>
        private AmbientLight ambient;

        public Material DisplayMaterial
        {
            get { return this.materialGroup; }
        }

        public AmbientLight Ambient { get { return ambient; } }

        public string Name
        {
            get
            {
                if (this.material == null)
                {
                    // A null material, from the constructor or after Detach, shows the
                    // NullPointerLabel resource instead of reading Name.
                    return TelveVo.Radical.Properties.Properties.Resources.NullPointerLabel;
                }
                return (string)this.material.getProperty("Name");
            }
        }

        public MaterialModel(vcCOM.IvcMaterial mat)
        {
            this.material = mat;

            this.materialGroup = new MaterialGroup();
            // With no material the group stays empty and Ambient stays null.
            if (material != null)
            {
                double opacity = (double)material.getProperty("Opacity");
                double[] color = (double[])material.getProperty("Ambient");
                ambient = new AmbientLight();
                ambient.Color = ArrayToColor(color);

                color = (double[])material.getProperty("Diffuse");
                DiffuseMaterial diffuse = new DiffuseMaterial();
                SolidColorBrush brush = new SolidColorBrush();
                brush.Color = ArrayToColor(color);
                // Opacity goes on each brush, since the colours built by ArrayToColor are always
                // fully opaque.
                brush.Opacity = opacity;
                diffuse.Brush = brush;
                this.materialGroup.Children.Add(diffuse);

                color = (double[])material.getProperty("Specular");
                SpecularMaterial specular = new SpecularMaterial();
                brush = new SolidColorBrush();
                brush.Color = ArrayToColor(color);
                brush.Opacity = opacity;
                specular.Brush = brush;
                specular.SpecularPower = (double)material.getProperty("Shininess");
                this.materialGroup.Children.Add(specular);
            }
        }

        public static Color ArrayToColor(double[] array)
        {
            // Needs at least three elements; each is scaled by 255 and truncated, so 0.5 gives 127
            // and 1.0 gives 255, and any fourth element is ignored.
            return Color.FromArgb(255, (byte)(array[0] * 255.0), (byte)(array[1] * 255.0), (byte)(array[2] * 255.0));
        }

        public static double[] ColorToArray(Color color)
        {
            // The colour's alpha is dropped and the fourth element is always 1.0; R 255 becomes
            // 1.0.
            return new double[] { color.R / 255.0, color.G / 255.0, color.B / 255.0, 1.0 };
        }

        public vcCOM.IvcMaterial Material { get { return material; } }

        public void Detach()
        {
            // Only the reference is cleared; the WPF material group and light already built are
            // kept.
            material = null;
        }

    }
}
