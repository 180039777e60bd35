using System;
using FontStashSharp;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MeoMotion
{
    // Draws textured quads from one texture, given by Begin, with source rectangles in texture
    // pixels. Rectangle draws go through a SpriteBatch in Deferred mode, so they come out in call
    // order; free four-corner quads are drawn as two triangles between two flushes of that
    // SpriteBatch, which keeps them in the same order too.
    public class QuadBatch
    {
        // Shared with Text; DrawString and DrawStringFast draw with it.
        public SpriteFontBase font;

        GraphicsDevice device;
        SpriteBatch sprite_batch;
        BasicEffect effect;
        VertexPositionColorTexture[] verts = new VertexPositionColorTexture[6];
        // A white pixel of its own, so plain lines show whatever texture Begin was given.
        Texture2D white;

        Texture2D tex;
        BlendState blend;
        SamplerState sampler;
        DepthStencilState depth;
        Matrix matrix;

        public QuadBatch(GraphicsDevice device)
        {
            this.device = device;
            sprite_batch = new SpriteBatch(device);
            effect = new BasicEffect(device);
            effect.TextureEnabled = true;
            effect.VertexColorEnabled = true;
            effect.LightingEnabled = false;
            white = new Texture2D(device, 1, 1);
            white.SetData(new Color[] { Color.White });
        }

        public void Begin(Texture2D tex, BlendState blend)
        {
            Begin(tex, blend, SamplerState.LinearClamp, DepthStencilState.None, Matrix.Identity);
        }

        public void Begin(Texture2D tex, BlendState blend, SamplerState sampler, DepthStencilState depth, Matrix matrix)
        {
            this.tex = tex;
            this.blend = blend;
            this.sampler = sampler;
            this.depth = depth;
            this.matrix = matrix;
            StartSprites();
        }

        public void End()
        {
            sprite_batch.End();
        }

        void StartSprites()
        {
            // CullNone because flipped or mirrored quads turn their triangles around.
            sprite_batch.Begin(SpriteSortMode.Deferred, blend, sampler, depth, RasterizerState.CullNone, null, matrix);
        }

        // Rotation and scale are about the top-left corner of the quad.
        public void Draw(Rectangle src, Vector2 pos, Vector2 scale, float rot, Color color, SpriteEffects fx)
        {
            sprite_batch.Draw(tex, pos, src, color, rot, Vector2.Zero, scale, fx, 0);
        }

        public void Draw(Rectangle src, Vector2 pos, Color color, SpriteEffects fx)
        {
            sprite_batch.Draw(tex, pos, src, color, 0, Vector2.Zero, 1.0f, fx, 0);
        }

        public void Draw(Vector2 pos, Color color, SpriteEffects fx)
        {
            sprite_batch.Draw(tex, pos, null, color, 0, Vector2.Zero, 1.0f, fx, 0);
        }

        public void DrawDest(Rectangle src, Rectangle dest, Color color, SpriteEffects fx)
        {
            sprite_batch.Draw(tex, dest, src, color, 0, Vector2.Zero, fx, 0);
        }

        public void FillRect(Rectangle src, Rectangle dest, Color color)
        {
            sprite_batch.Draw(tex, dest, src, color);
        }

        // The source is stretched along a to b, and width pixels across, centred on the line.
        public void DrawLine(Rectangle src, Vector2 a, Vector2 b, Color color, float width)
        {
            Vector2 d = b - a;
            float rot = (float)Math.Atan2(d.Y, d.X);
            Vector2 scale = new Vector2(d.Length() / src.Width, width / src.Height);
            sprite_batch.Draw(tex, a, src, color, rot, new Vector2(0, src.Height / 2.0f), scale, SpriteEffects.None, 0);
        }

        public void DrawLine(Vector2 a, Vector2 b, Color color, float width)
        {
            Vector2 d = b - a;
            float rot = (float)Math.Atan2(d.Y, d.X);
            sprite_batch.Draw(white, a, null, color, rot, new Vector2(0, 0.5f), new Vector2(d.Length(), width), SpriteEffects.None, 0);
        }

        // v1..v4 are the top-left, top-right, bottom-right and bottom-left corners, relative to
        // origin. The quad may be any shape, so it cannot go through SpriteBatch.
        public void DrawTransformedVertices(Rectangle src, Vector2 origin, Vector2 v1, Vector2 v2, Vector2 v3, Vector2 v4, Color color, SpriteEffects fx)
        {
            float u0 = src.X / (float)tex.Width;
            float u1 = (src.X + src.Width) / (float)tex.Width;
            float t0 = src.Y / (float)tex.Height;
            float t1 = (src.Y + src.Height) / (float)tex.Height;
            if ((fx & SpriteEffects.FlipHorizontally) != 0)
            {
                float swap = u0; u0 = u1; u1 = swap;
            }
            if ((fx & SpriteEffects.FlipVertically) != 0)
            {
                float swap = t0; t0 = t1; t1 = swap;
            }

            Vector2 p1 = origin + v1, p2 = origin + v2, p3 = origin + v3, p4 = origin + v4;
            verts[0] = new VertexPositionColorTexture(new Vector3(p1, 0), color, new Vector2(u0, t0));
            verts[1] = new VertexPositionColorTexture(new Vector3(p2, 0), color, new Vector2(u1, t0));
            verts[2] = new VertexPositionColorTexture(new Vector3(p3, 0), color, new Vector2(u1, t1));
            verts[3] = verts[0];
            verts[4] = verts[2];
            verts[5] = new VertexPositionColorTexture(new Vector3(p4, 0), color, new Vector2(u0, t1));

            // Everything queued before this quad must reach the target first.
            sprite_batch.End();

            Viewport vp = device.Viewport;
            effect.World = matrix;
            effect.View = Matrix.Identity;
            effect.Projection = Matrix.CreateOrthographicOffCenter(0, vp.Width, vp.Height, 0, 0, 1);
            effect.Texture = tex;
            device.BlendState = blend;
            device.DepthStencilState = depth;
            device.RasterizerState = RasterizerState.CullNone;
            device.SamplerStates[0] = sampler;
            effect.CurrentTechnique.Passes[0].Apply();
            device.DrawUserPrimitives(PrimitiveType.TriangleList, verts, 0, 2);

            StartSprites();
        }

        public void DrawString(string s, Vector2 pos, Color color, Alignment align)
        {
            if (align != Alignment.LeftAlign)
            {
                float w = font.MeasureString(s).X;
                if (align == Alignment.RightAlign)
                    pos.X -= w;
                else
                    pos.X -= w / 2;
            }
            font.DrawText(sprite_batch, s, pos, color);
        }

        public void DrawStringFast(string s, Vector2 pos, Color color)
        {
            font.DrawText(sprite_batch, s, pos, color);
        }

        // For Text, which picks a font of its own size so the glyphs are not scaled.
        public void DrawString(SpriteFontBase f, string s, Vector2 pos, Color color)
        {
            f.DrawText(sprite_batch, s, pos, color);
        }
    }
}
