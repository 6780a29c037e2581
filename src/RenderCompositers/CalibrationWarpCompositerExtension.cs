/*
 * Draws a calibration overlay on the rendered image: the outline of a quadrilateral given by four
 * corner points, with each edge in its own color, plus its two diagonals and an optional small
 * square around a highlighted corner. Init builds one shader and a two-vertex line mesh, and
 * Destroy frees both. Render draws every segment with that single mesh, feeding the endpoints and
 * color to the shader as uniforms before each draw. Points use a 0 to 1 range across the render
 * area.
 */
using System;
using Sylano.VSN.Infra.Interfaces.Rendering;
using Sylano.VSN.Infra.Model.Rendering;
using Sylano.Math3D;

namespace Sylano.VSN.Cave.RenderCompositers
{
    class CalibrationWarpCompositerExtension : CompositerExtension
    {


        /// <summary>
        /// When false, Render returns before installing the shader or drawing anything.
        /// </summary>
        internal bool Active { get; set; }

        internal Vector2 TopLeft { get; set; }

        internal Vector2 TopRight { get; set; }

        internal Vector2 BottomLeft { get; set; }

        internal Vector2 BottomRight { get; set; }

        internal Vector3 LeftColor { get; set; }

        internal Vector3 RightColor { get; set; }

        internal Vector3 TopColor { get; set; }

        internal Vector3 BottomColor { get; set; }

        /// <summary>
        /// Null hides the corner marker; otherwise the marker square is centred on this point.
        /// </summary>
        internal Vector2? Corner { get; set; }

        internal Vector3 DiagonalColor { get; set; }

        internal Vector3 CornerColor { get; set; }

        /// <summary>
        /// Depth testing is off, so the lines are not hidden by scene depth.
        /// </summary>
        private DrawMeshParameters _parameters = new DrawMeshParameters { BlendState = BlendState.Default, DepthTest = false, LineWidth = 1 };

        private RenderEngineShader _shader;

        private RenderEngineMesh _mesh;

        /// <summary>
        /// The null-conditional calls cover the case where Init never ran and nothing was created.
        /// </summary>
        public override void Destroy()
        {
            _mesh?.Destroy();
            _shader?.Destroy();
        }

        public override void Init(IRenderEngine renderEngine)
        {
            // The vertex shader places the single float attribute along a segment: position 0
            // gives data.xy (the start), and position 1 gives data.zw (the end).
            string vertexShader = 
                @"#version 420
in float position;
uniform mat4 MVP;
uniform vec4 data;

void main()
{ 
  vec2 start = vec2(data.x, data.y);
  vec2 end = vec2(data.z, data.w);
  vec2 interpolated = ((1-position) * start) + (position * end);
  gl_Position = MVP * vec4(interpolated, 0.0, 1.0);
}
";
            string fragmentShader =
               @"#version 420
out vec4 frag_color;
uniform vec3 color;

void main()
{
  frag_color = vec4(color, 1.0);
}
";
            _shader = renderEngine.CreateShader(vertexShader, fragmentShader);
            // Two vertices, 0 and 1, joined by one index pair form a single segment, which the
            // shader stretches to any pair of endpoints.
            _mesh = renderEngine.CreateMesh(new[] {0.0f, 1.0f}, new UInt16[] {0, 1}, true);

           // Binds one float per vertex to the shader's position input, so it needs the shader
           // created just above.
           _mesh.PrepareVertexAttribute(_shader, "position", 1, 0);

        }

        public override void Render(IExtensionRenderer renderer, Viewport renderArea)
        {
            if (Active == false) return;
            
            // The shader is installed before any uniform update or draw, and installing null at
            // the end removes it once the overlay is done.
            renderer.InstallShader(_shader);

            // The projection spans 0 to 1 on both axes, which is why the corner points and the
            // marker size are given as fractions of the render area.
            _shader.UpdateUniformValue("MVP", Matrix4.InitOpenGLOrthographicProjection(0,1,1,0,-1,0));

            RenderLine(renderer, TopLeft, TopRight, TopColor);
            RenderLine(renderer, TopRight, BottomRight, RightColor);
            RenderLine(renderer, BottomRight, BottomLeft, BottomColor);
            RenderLine(renderer, BottomLeft, TopLeft, LeftColor);

            // Both diagonals share one color, separate from the four edge colors.
            RenderLine(renderer, TopLeft, BottomRight, DiagonalColor);
            RenderLine(renderer, TopRight, BottomLeft, DiagonalColor);

            if (Corner != null)
            {
                // Converts a 5-pixel half size into area fractions, so the marker is about 10
                // pixels across at any resolution. For example, a 1920x1080 area gives half sizes
                // of about 0.0026 and 0.0046.
                Vector2 halfSize = new Vector2(5f / renderArea.Width, 5f / renderArea.Height);
                // The four edges of the marker square, each running from one corner of the square
                // to the next around it.
                RenderLine(renderer, new Vector2(Corner.Value.X - halfSize.X, Corner.Value.Y - halfSize.Y), new Vector2(Corner.Value.X + halfSize.X, Corner.Value.Y - halfSize.Y), CornerColor);
                RenderLine(renderer, new Vector2(Corner.Value.X + halfSize.X, Corner.Value.Y - halfSize.Y), new Vector2(Corner.Value.X + halfSize.X, Corner.Value.Y + halfSize.Y), CornerColor);
                RenderLine(renderer, new Vector2(Corner.Value.X + halfSize.X, Corner.Value.Y + halfSize.Y), new Vector2(Corner.Value.X - halfSize.X, Corner.Value.Y + halfSize.Y), CornerColor);
                RenderLine(renderer, new Vector2(Corner.Value.X - halfSize.X, Corner.Value.Y + halfSize.Y), new Vector2(Corner.Value.X - halfSize.X, Corner.Value.Y - halfSize.Y), CornerColor);
            }

            renderer.InstallShader(null);
        }

        /// <summary>
        /// Every draw reuses the one mesh, so the endpoints and color must be written to the
        /// uniforms right before DrawMesh for each segment.
        /// </summary>
        private void RenderLine(IExtensionRenderer renderer, Vector2 start, Vector2 end, Vector3 color)
        {
            _shader.UpdateUniformValue("data", new Vector4(start.X, start.Y, end.X, end.Y));
            _shader.UpdateUniformValue("color", color);

            renderer.DrawMesh(_mesh, DrawMode.Lines, _parameters);
        }
    }
}
