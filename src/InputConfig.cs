using UnityEngine.InputSystem;

/// <summary>
/// The project's input actions, in the shape of the input package's generated wrapper: action map
/// Character with the Vector2 action Move on W/A/S/D.
/// </summary>
public class InputConfig
{
    private readonly InputActionMap m_Character;
    private readonly InputAction m_Character_Move;

    public InputConfig()
    {
        m_Character = new InputActionMap("Character");
        m_Character_Move = m_Character.AddAction("Move", InputActionType.Value);
        m_Character_Move.AddCompositeBinding("2DVector")
            .With("Up", "<Keyboard>/w")
            .With("Down", "<Keyboard>/s")
            .With("Left", "<Keyboard>/a")
            .With("Right", "<Keyboard>/d");
    }

    public void Enable() => m_Character.Enable();

    public void Disable() => m_Character.Disable();

    public CharacterActions Character => new CharacterActions(this);

    public struct CharacterActions
    {
        private InputConfig m_Wrapper;

        public CharacterActions(InputConfig wrapper) { m_Wrapper = wrapper; }

        public InputAction Move => m_Wrapper.m_Character_Move;
    }
}
