/*
 * Draws a translucent full-screen grid as a compositing overlay, with Factor as its opacity and
 * Color as its RGB. Init builds a shader and a two-vertex line mesh once. Render then redraws that
 * same mesh once per grid line, moving its endpoints through a uniform, and Destroy releases both
 * resources.
 */
namespace Sylano.VSN.Cave.Extensions.Rendering
{
	using Sylano.Math3D;
	using Sylano.VSN.Infra.Interfaces.Rendering;
	using Sylano.VSN.Infra.Model.Rendering;

	internal class ProximityWarningCompositerExtension : CompositerExtension
	{
		private RenderEngineShader _shader;
		private RenderEngineMesh _mesh;

		/// <summary>
		/// Straight alpha blending lets Factor act as opacity. With depth testing off, the lines
		/// draw over whatever the frame already holds.
		/// </summary>
		private DrawMeshParameters _parameters = new DrawMeshParameters()
		{
			BlendState = Infra.Interfaces.Rendering.BlendState.StraightAlpha,
			DepthTest = false,
			LineWidth = 3,
		};

		public float Factor {get; set;}
		public Vector3 Color {get; set;}

		//----------------------------------------------------------------------------
		public override void Destroy()
		{
			// The null-conditional calls make Destroy do nothing if Init never ran.
			_mesh?.Destroy();
			_shader?.Destroy();
		}

		//----------------------------------------------------------------------------
		public override void Init(IRenderEngine renderEngine)
		{
			var vertexShader = "#version 420\r\n" +
				"in float position;\r\n" +
				"uniform mat4 MVP;\r\n" +
				"uniform vec4 data;\r\n" +
				"\r\n" +
				"void main()\r\n" +
				"{ \r\n" +
				"  vec2 start = vec2(data.x, data.y);\r\n" +
				"  vec2 end = vec2(data.z, data.w);\r\n" +
				"  vec2 interpolated = ((1-position) * start) + (position * end);\r\n" +
				"  gl_Position = MVP * vec4(interpolated, 0.0, 1.0);\r\n" +
				"}\r\n";
			var fragmentShader = "#version 420\r\n" +
				"out vec4 frag_color;\r\n" +
				"uniform vec4 color;\r\n" +
				"\r\n" +
				"void main()\r\n" +
				"{\r\n" +
				"  frag_color = color;\r\n" +
				"}\r\n";
			_shader = renderEngine.CreateShader(vertexShader, fragmentShader);
			// The vertex values 0 and 1 are blend weights, not positions. The vertex shader mixes
			// the data uniform's start and end points with them, so this one mesh serves every
			// line.
			_mesh = renderEngine.CreateMesh(new[] { 0f, 1f }, new ushort[] { 0, 1 }, true);
			_mesh.PrepareVertexAttribute(_shader, "position", 1, 0);
		}

		//----------------------------------------------------------------------------
		public override void Render(IExtensionRenderer renderer, Viewport renderArea)
		{
			// Below 1% opacity nothing is drawn, so a Factor of 0 turns the overlay off.
			if (Factor < 0.01)
				return;

			renderer.InstallShader(_shader);
			// The line endpoints below are given in 0 to 1 units, matching the 0 and 1 bounds
			// passed to this projection.
			_shader.UpdateUniformValue("MVP", Matrix4.InitOpenGLOrthographicProjection(0, 1, 1, 0, -1, 0));
			var color = new Vector4(Color.X, Color.Y, Color.Z, Factor);

			// Steps of 0.2 from 0 give vertical lines at x = 0, 0.2, 0.4 and onward while below 1.
			// The next loop does the same for horizontal lines.
			for (var i = 0f; i < 1; i += 0.2f)
				RenderLine(renderer, new Vector2(i, 0), new Vector2(i, 1), color);
			for (var i = 0f; i < 1; i += 0.2f)
				RenderLine(renderer, new Vector2(0, i), new Vector2(1, i), color);

			renderer.InstallShader(null);
		}

		private void RenderLine(IExtensionRenderer renderer, Vector2 start, Vector2 end, Vector4 color)
		{
			_shader.UpdateUniformValue("data", new Vector4(start.X, start.Y, end.X, end.Y));
			_shader.UpdateUniformValue("color", color);
			renderer.DrawMesh(_mesh, Infra.Interfaces.Rendering.DrawMode.Lines, _parameters);
		}
	}
}
