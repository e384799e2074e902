/*
 * Loads a model through the game's content manager, plus a toon effect and texture when asked, and
 * draws it each frame as a drawable game component. Position, Scale, Rotation and the caller-set
 * World, View and Projection fields are combined in Draw into each mesh's world matrix, so callers
 * assign them before drawing. The constructor builds a bounding sphere once from the mesh bounds
 * and prepares the renderer that DrawBoundingVolume uses after every draw. Draw takes the toon
 * path whenever the toon effect was loaded and otherwise sets up each mesh's BasicEffect.
 * UpdateBoundingBox gives a box built from the vertex positions instead.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using XNA4SkinnedModel;

namespace XNA4
{
    public class ModelNode : DrawableGameComponent
    {
        /// <summary>
        /// Kept for its GraphicsDevice, which DrawBoundingVolume passes to the sphere renderer.
        /// </summary>
        private Game game;
        protected Model model;
        protected string name;

        public Vector3 Position;
        public float Scale;
        public Quaternion Rotation;
        public Matrix World;
        public Matrix View;
        public Matrix Projection;

        private Effect ToonEffect;
        private Texture2D ToonTexture;

        public ModelNode(Game game, string modelAssetName)
            : this(game, modelAssetName, Vector3.Zero, 1.0f, Quaternion.Identity, false)
        { }

        public bool Toon = false;

        /// <summary>
        /// Set once in the constructor; later changes to Position or Scale leave it as it was
        /// unless UpdateBoundingSphere is called again.
        /// </summary>
        public BoundingSphere Sphere;

        public ModelNode(Game game, string modelAssetName, Vector3 position, float scale, Quaternion rotate, bool toon)
            : base(game)
        {
            this.game = game;

            name = modelAssetName;
            // The model is loaded only when a content manager exists and the asset name is not
            // empty; with no model, Draw returns at once.
            if (null != game.Content && null == model && string.Empty != name)
                model = game.Content.Load<Model>(name);

            if (null != game.Content)
                if (toon)
                {
                    // These assets are loaded only for toon nodes, and a non-null ToonEffect is
                    // what sends Draw down the toon path.
                    ToonEffect = game.Content.Load<Effect>("Effect\\Toon");
                    ToonTexture = game.Content.Load<Texture2D>("Effect\\HelicopterTexture");
                }
            Position = position;
            Scale = scale;
            Rotation = rotate;

            // Position and Scale must already be assigned, since the sphere is centered at
            // Position and its radius multiplied by Scale.
            Sphere = UpdateBoundingSphere();
            System.Diagnostics.Trace.WriteLine("boundingsphere = " + Sphere);

            // Prepares the shared renderer that DrawBoundingVolume calls; it runs for every node
            // constructed.
            BoundingSphereRenderer.InitializeGraphics(game.GraphicsDevice, 30);
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override void Update(GameTime gameTime)
        {
            // there isn't really any code we want to use here
        }

        protected BoundingBox UpdateBoundingBox()
        {
            // ModelMesh.BoundingSphere only computes bounds for that mesh, independent of anything we do with bone transforms in our draw code
            // Since that doesn't give us data we can use for collision detection, we need to create our own BoundingSphere based on the verts
            //
            var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var max = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            foreach (var msh in model.Meshes)
            {
                foreach (var part in msh.MeshParts)
                {
                    int strideSize = part.VertexBuffer.VertexDeclaration.VertexStride;
                    // This is a byte count. For example, 100 vertices with a
                    // 32-byte stride give 3200 bytes, which is 800 floats read in steps of 8.
                    int numBytes = part.NumVertices * strideSize;
                    float[] vertexData = new float[numBytes / sizeof(float)];
                    // Fills the array with the part's vertex data as raw floats, position and
                    // every other vertex element alike.
                    part.VertexBuffer.GetData<float>(vertexData);

                    // Each step skips one whole vertex, the stride counted in floats, and only the
                    // first three floats of each vertex are read as its position.
                    for (int i = 0; i < numBytes / sizeof(float); i += strideSize / sizeof(float))
                    {
                        // Only World is applied here, not Position, Scale or Rotation, so the box
                        // is in whatever space World maps to.
                        Vector3 transformed = Vector3.Transform(new Vector3(vertexData[i], vertexData[i + 1], vertexData[i + 2]), World);

                        min = Vector3.Min(min, transformed);
                        max = Vector3.Max(max, transformed);
                    }
                }
            }
            // With no vertices at all, min stays at float.MaxValue and max at float.MinValue.
            return new BoundingBox(min, max);
        }

        protected BoundingSphere UpdateBoundingSphere()
        {
            var sphere = new BoundingSphere();
            foreach (ModelMesh msh in model.Meshes)
            {
                // A zero radius marks the still-empty sphere, so the first mesh's sphere is taken
                // as is and each later one is merged into it.
                if (0 == sphere.Radius)
                    sphere = msh.BoundingSphere;
                else
                    sphere = BoundingSphere.CreateMerged(sphere, msh.BoundingSphere);
            }
            // The merged center is replaced by Position and the radius scaled; a radius of 50 at
            // Scale 0.2 becomes 10.
            sphere.Center = Position;
            sphere.Radius = sphere.Radius * Scale;
            return sphere;
        }

        public override void Draw(GameTime gameTime)
        {
            if (null == model) return;

            var transforms = new Matrix[model.Bones.Count];
            // These absolute bone transforms are used only by the BasicEffect path below.
            model.CopyAbsoluteBoneTransformsTo(transforms);

            if (ToonEffect != null)
            {
                foreach (ModelMesh msh in model.Meshes)
                {
                    foreach (var part in msh.MeshParts)
                    {
                        // Every part gets the same toon effect, so the parameters set next apply
                        // to all parts drawn with it.
                        part.Effect = ToonEffect;

                        // With row vectors this applies the bone transform first, then scale,
                        // rotation, translation to Position, and World last.
                        ToonEffect.Parameters["World"].SetValue(
                            msh.ParentBone.Transform *
                            Matrix.CreateScale(Scale) *
                            Matrix.CreateFromQuaternion(Rotation) *
                            Matrix.CreateTranslation(Position) *
                            World
                        );
                        ToonEffect.Parameters["View"].SetValue(View);
                        ToonEffect.Parameters["Projection"].SetValue(Projection);

                        // These are for toon
                        ToonEffect.Parameters["WorldInverseTranspose"].SetValue(
                            Matrix.Transpose(
                                Matrix.Invert(
                                    msh.ParentBone.Transform *
                                    Matrix.CreateScale(Scale) *
                                    Matrix.CreateFromQuaternion(Rotation) *
                                    Matrix.CreateTranslation(Position) *
                                    World
                                )
                            )
                        );
                        ToonEffect.Parameters["Texture"].SetValue(ToonTexture);
                    }
                    msh.Draw();
                }
            }
            else
            {
                foreach (ModelMesh msh in model.Meshes)
                {
                    // The cast in this foreach throws if a mesh's effect is not a BasicEffect.
                    foreach (BasicEffect effect in msh.Effects)
                    {
                        effect.EnableDefaultLighting();
                        // Same order as the toon path, but starting from the bone's absolute
                        // transform rather than its parent-relative one.
                        effect.World = transforms[msh.ParentBone.Index] * Matrix.CreateScale(Scale) * Matrix.CreateFromQuaternion(Rotation) * Matrix.CreateTranslation(Position) * World;
                        effect.View = View;
                        effect.Projection = Projection;
                    }
                    msh.Draw();
                }
            }
            // The sphere is drawn after the model, through World, though its center already holds
            // Position.
            DrawBoundingVolume();
        }

        public virtual void DrawBoundingVolume()
        {
            BoundingSphereRenderer.Render(Sphere, game.GraphicsDevice, World, View, Projection, Color.White);
        }
    }
}
