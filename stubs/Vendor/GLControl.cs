namespace OpenTK;

/// <summary>
/// Stand-in for OpenTK's WinForms GLControl (the renderer's OpenGL control), which no registry
/// serves for this framework: only what OpenGLUtils calls - its size and MakeCurrent.
/// </summary>
public class GLControl
{
    [ThreadStatic]
    private static GLControl? current;

    public int Width { get; set; }

    public int Height { get; set; }

    /// <summary>
    /// Makes this control the one the calling thread draws to.
    /// </summary>
    public void MakeCurrent() => current = this;
}
