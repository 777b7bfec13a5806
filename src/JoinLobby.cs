/*
 * Drives the join side of the lobby: it splits a pasted host:port address into the IP and port
 * fields, opens and closes the panel through an animator flag, and asks the multiplayer manager to
 * connect as a client. After connecting, the join button is hidden and waiting text is shown.
 */
using System;
using TMPro;
using UnityEngine;

public class JoinLobby : MonoBehaviour
{
    [Header("Form Input")]
    [SerializeField] private TMP_InputField ipInput;
    [SerializeField] private TMP_InputField portInput;
    [SerializeField] private TMP_InputField jointAddress;

    [Header("Animation & Flow"), SerializeField] private Animator canvasAnimator;
    
    [SerializeField] private Transform joinButton;
    [SerializeField] private Transform waitingText;

    private bool open;

    public void FromJointAddress()
    {
        if (!jointAddress.text.Contains(":"))
            throw new FormatException($"IP address field must include the character ':'");

        string[] parts = jointAddress.text.Split(":");

        this.ipInput.text = parts[0];
        this.portInput.text = parts[1];
    }

    public void OpenPanel()
    {
        if (!open)
        {
            // The flag is set first and then passed, so the animator always receives the new
            // state.
            open = true;
            canvasAnimator.SetBool("JoinPanelOpen", open);
        }
    }

    public void ClosePanel()
    {
        if (open)
        {
            open = false;
            canvasAnimator.SetBool("JoinPanelOpen", open);
        }
    }

    public void JoinGame()
    {
        // Call MultiplayerManager for actual joining
        Singleton<MultiplayerManager>.Instance.StartClient(ipInput.text, Int32.Parse(portInput.text));

        // The button swap happens only if Int32.Parse and StartClient return without throwing.
        joinButton.gameObject.SetActive(false);
        waitingText.gameObject.SetActive(true);

    }
}
