using UnityEngine.InputSystem;

/// <summary>
/// The input actions of the project's input actions asset, as Unity generates them: the map
/// PlayerControls with PlayPause on the space bar and Next on the right arrow.
/// </summary>
public class NewControls
{
    private readonly InputAction m_PlayerControls_PlayPause = new InputAction("PlayPause", InputActionType.Button, "<Keyboard>/space");
    private readonly InputAction m_PlayerControls_Next = new InputAction("Next", InputActionType.Button, "<Keyboard>/rightArrow");

    public PlayerControlsActions PlayerControls
    {
        get { return new PlayerControlsActions(this); }
    }

    public struct PlayerControlsActions
    {
        private readonly NewControls m_Wrapper;

        public PlayerControlsActions(NewControls wrapper)
        {
            m_Wrapper = wrapper;
        }

        public InputAction PlayPause
        {
            get { return m_Wrapper.m_PlayerControls_PlayPause; }
        }

        public InputAction Next
        {
            get { return m_Wrapper.m_PlayerControls_Next; }
        }

        public void Enable()
        {
            PlayPause.Enable();
            Next.Enable();
        }

        public void Disable()
        {
            PlayPause.Disable();
            Next.Disable();
        }
    }
}
