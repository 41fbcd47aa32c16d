namespace OpenTK;

/// <summary>
/// Stand-in for OpenTK's WinForms GLControl (the renderer's OpenGL control), which no registry
/// serves for this framework: only what OpenGLUtils calls - its size and MakeCurrent. There is no
/// GL context here, so MakeCurrent does nothing.
/// </summary>
public class GLControl
{
    public int Width { get; set; }

    public int Height { get; set; }

    public void MakeCurrent() { }
}
