/*
 * Draws each mesh of a model with one set of matrices and a single tint color and alpha.
 */
namespace Microsoft.Xna.Framework.Graphics
{
    public static class ModelExtensions
    {
        public static void Draw(this Model m, Matrix world, Matrix view, Matrix projection, Vector3 color, float alpha)
        {
            foreach (var mesh in m.Meshes)
            {
                // The cast throws if a mesh holds any effect other than BasicEffect.
                foreach (BasicEffect b in mesh.Effects)
                {
                    b.EnableDefaultLighting();
                    b.World = world;
                    b.View = view;
                    b.LightingEnabled = false;
                    b.Projection = projection;
                    b.DiffuseColor = color;
                    b.Alpha = alpha;
                }
                // Called once every effect of this mesh has its new settings.
                mesh.Draw();
            }
        }
    }
}
