using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace XNA4SkinnedModel
{
    /// <summary>
    /// Draws a bounding sphere as three circles of line segments, one around each axis.
    /// </summary>
    public static class BoundingSphereRenderer
    {
        private static BasicEffect effect;
        private static VertexPosition[] vertices;

        // Unit circles in the XY, XZ and YZ planes, as a line list of sphereResolution segments each.
        // Every node calls this; the effect and circles are made again only for another device or
        // resolution.
        public static void InitializeGraphics(GraphicsDevice graphicsDevice, int sphereResolution)
        {
            if (effect != null && effect.GraphicsDevice == graphicsDevice && vertices.Length == sphereResolution * 6)
                return;
            effect = new BasicEffect(graphicsDevice);
            vertices = new VertexPosition[sphereResolution * 6];
            float step = MathHelper.TwoPi / sphereResolution;
            for (int i = 0; i < sphereResolution * 2; i++)
            {
                // Each segment runs from point i/2 to the next one.
                float angle = (i / 2 + i % 2) * step;
                float cos = (float)Math.Cos(angle), sin = (float)Math.Sin(angle);
                vertices[i] = new VertexPosition(new Vector3(cos, sin, 0));
                vertices[i + sphereResolution * 2] = new VertexPosition(new Vector3(cos, 0, sin));
                vertices[i + sphereResolution * 4] = new VertexPosition(new Vector3(0, cos, sin));
            }
        }

        public static void Render(BoundingSphere sphere, GraphicsDevice graphicsDevice, Matrix world, Matrix view, Matrix projection, Color color)
        {
            effect.World = Matrix.CreateScale(sphere.Radius) * Matrix.CreateTranslation(sphere.Center) * world;
            effect.View = view;
            effect.Projection = projection;
            effect.DiffuseColor = color.ToVector3();
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                graphicsDevice.DrawUserPrimitives(PrimitiveType.LineList, vertices, 0, vertices.Length / 2);
            }
        }
    }
}
