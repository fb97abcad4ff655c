/*
 * Moves a camera entity between two fixed poses, one raised behind the scene and one almost
 * straight overhead, using a two-state machine that OnUpdate advances each frame. ChangeView flips
 * the target view and raises a flag. The ReadKey state consumes that flag and starts the Animation
 * state, which blends the two stored poses over time and re-aims the camera at a fixed point. View
 * changes and zoom requests are ignored while an animation runs.
 */
using System.Numerics;
using SolribexEngine;
using SolribexEngine.Components;
using SolribexEngine.Util;

namespace Solribex.Presentation.View.Components.Avalonia.Maquina;

internal sealed class CameraController : Behaviour
{
    /// <summary>
    /// Set by ChangeView and cleared by the ReadKey state on its next update, so one request starts
    /// exactly one animation.
    /// </summary>
    private bool changeView = false;
    private CameraView cameraView = CameraView.Perspective;
    private Transform cameraPerspective;
    private Transform cameraOrtographic;
    /// <summary>
    /// Blend factor for the animation: reset to 0 when Animation is entered and clamped to 1 on its
    /// last frame.
    /// </summary>
    private float t = 0;

    private StateMachine<CameraState> stateMachine;

    public override void OnCreate()
    {
        ref var transform = ref Get<TransformComponent>();
        transform.localTransform.Position = new Vector3(0, 6, 10);
        transform.localTransform.LookAt(new Vector3(0, 0, -3), Vector3.UnitY);
        cameraPerspective = transform.localTransform;

        cameraOrtographic = new Transform();
        cameraOrtographic.Position = new Vector3(0, 20, 0.1f);
        cameraOrtographic.LookAt(new Vector3(0, 0, -3), Vector3.UnitY);

        stateMachine = new StateMachine<CameraState>(
        [
            new StateNode<CameraState>(CameraState.ReadKey, state =>
            {
                // On state entered
            }, state =>
            {
                // On state updated
                if (changeView == true)
                {
                    state.CurrentState = CameraState.Animation;
                    changeView = false;
                }
            }, state =>
            {
                // On state exited

            }),
            new StateNode<CameraState>(CameraState.Animation, state =>
            {
                // On state entered
                t = 0;
            }, state =>
            {
                // On state updated
                if (t >= 1.0f)
                {
                    // Clamping before the blend below makes the last frame land exactly on the
                    // target pose instead of overshooting it.
                    t = 1.0f;
                    state.CurrentState = CameraState.ReadKey;
                }

                ref var transform = ref Get<TransformComponent>();
                if (cameraView == CameraView.Perspective)
                {
                    // cameraView already holds the view being switched to, so this choice of
                    // operand order follows the destination view.
                    transform.localTransform = cameraOrtographic.Blend(cameraPerspective, t);
                }
                else
                {
                    transform.localTransform = cameraPerspective.Blend(cameraOrtographic, t);
                }

                // The camera is re-aimed at (0, 0, -3) after every blend, whatever orientation the
                // blend produced.
                transform.localTransform.LookAt(new Vector3(0, 0, -3), Vector3.UnitY);

                // Advances by twice the frame time, so at a DeltaTime of 0.016 the blend takes
                // roughly 30 frames to reach 1.
                t += Time.DeltaTime * 2;
            }, state =>
            {
                // On state exited
            })
        ]);
    }

    public override void OnUpdate()
    {
        stateMachine.Update();
    }

    public void ChangeView()
    {
        if (stateMachine.InState(CameraState.Animation))
        {
            return;
        }

        // cameraView flips here, before the animation starts, and the Animation state relies on
        // that to choose the blend direction.
        changeView = true;

        if (cameraView == CameraView.Perspective)
        {
            cameraView = CameraView.Ortographic;
        }
        else
        {
            cameraView = CameraView.Perspective;
        }
    }

    public void ZoomIn()
    {
        if (stateMachine.InState(CameraState.Animation))
        {
            return;
        }

        ref var transform = ref Get<TransformComponent>();
        // Scales the position toward the origin, so (0, 6, 10) becomes (0, 5.4, 9). The stored
        // pose for the current view is scaled too, so later animations keep the zoom.
        transform.localTransform.Position *= 0.9f;

        if (cameraView == CameraView.Perspective)
        {
            cameraPerspective.Position *= 0.9f;
        }
        else
        {
            cameraOrtographic.Position *= 0.9f;
        }
    }

    public void ZoomOut()
    {
        if (stateMachine.InState(CameraState.Animation))
        {
            return;
        }

        ref var transform = ref Get<TransformComponent>();
        // 1.1 is not the inverse of 0.9, so zooming in and then out leaves the position at 0.99 of
        // where it started.
        transform.localTransform.Position *= 1.1f;

        if (cameraView == CameraView.Perspective)
        {
            cameraPerspective.Position *= 1.1f;
        }
        else
        {
            cameraOrtographic.Position *= 1.1f;
        }
    }
}
