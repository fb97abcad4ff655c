/*
 * Enumerates the camera's two modes: reading key input or running an animation.
 */
namespace Solribex.Presentation.View.Components.Avalonia.Maquina
{
    internal enum CameraState
    { 
        ReadKey,
        Animation
    }
}
