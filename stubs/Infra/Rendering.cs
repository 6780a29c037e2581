// Stand-in for the host's renderer. There is no GPU here: RecordingRenderer records each draw with
// its mode, its parameters and the uniform values of the installed shader at that moment.
using System.Collections.Generic;
using Sylano.VSN.Infra.Interfaces.Rendering;

namespace Sylano.VSN.Infra.Model.Rendering
{
    public class Viewport
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class RenderEngineShader
    {
        public Dictionary<string, object> Uniforms { get; } = new Dictionary<string, object>();

        public void UpdateUniformValue(string name, Math3D.Matrix4 value) => Uniforms[name] = value;
        public void UpdateUniformValue(string name, Math3D.Vector4 value) => Uniforms[name] = value;
        public void UpdateUniformValue(string name, Math3D.Vector3 value) => Uniforms[name] = value;

        public void Destroy() { }
    }

    public class RenderEngineMesh
    {
        public void PrepareVertexAttribute(RenderEngineShader shader, string name, int size, int offset) { }

        public void Destroy() { }
    }

    public abstract class RenderExtension
    {
    }

    public abstract class CompositerExtension
    {
        public abstract void Init(IRenderEngine renderEngine);
        public abstract void Render(IExtensionRenderer renderer, Viewport renderArea);
        public abstract void Destroy();
    }
}

namespace Sylano.VSN.Infra.Interfaces.Rendering
{
    using Sylano.VSN.Infra.Model.Rendering;

    public enum BlendState
    {
        Default,
        StraightAlpha
    }

    public enum DrawMode
    {
        Lines
    }

    public class DrawMeshParameters
    {
        public BlendState BlendState { get; set; }
        public bool DepthTest { get; set; }
        public float LineWidth { get; set; }
    }

    public interface IRenderEngine
    {
        RenderEngineShader CreateShader(string vertexShader, string fragmentShader);
        RenderEngineMesh CreateMesh(float[] vertices, ushort[] indices, bool isStatic);
    }

    public interface IExtensionRenderer
    {
        void InstallShader(RenderEngineShader shader);
        void DrawMesh(RenderEngineMesh mesh, DrawMode mode, DrawMeshParameters parameters);
    }

    public class Draw
    {
        public DrawMode Mode { get; set; }
        public DrawMeshParameters Parameters { get; set; }
        public Dictionary<string, object> Uniforms { get; set; }
    }

    public class RecordingRenderer : IRenderEngine, IExtensionRenderer
    {
        private RenderEngineShader _installed;

        public List<Draw> Draws { get; } = new List<Draw>();

        public RenderEngineShader CreateShader(string vertexShader, string fragmentShader) => new RenderEngineShader();

        public RenderEngineMesh CreateMesh(float[] vertices, ushort[] indices, bool isStatic) => new RenderEngineMesh();

        public void InstallShader(RenderEngineShader shader) => _installed = shader;

        public void DrawMesh(RenderEngineMesh mesh, DrawMode mode, DrawMeshParameters parameters)
        {
            Draws.Add(new Draw { Mode = mode, Parameters = parameters, Uniforms = new Dictionary<string, object>(_installed.Uniforms) });
        }
    }
}
