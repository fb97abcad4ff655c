/*
 * Enumerates the camera projection choices: perspective or orthographic.
 */
namespace Solribex.Presentation.View.Components.Avalonia.Maquina
{
    internal enum CameraView
    { 
        Perspective,
        Ortographic
    }
}
