/*
 * Drives the host side of the lobby: it shows an IP, joins it with the port into a shareable
 * address, opens and closes the panel through an animator flag, and starts hosting on the typed
 * port. Once hosting starts, the host button is hidden, the client list and start button are
 * shown, and the start button fades in over a few frames.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class HostLobby : MonoBehaviour
{

    [Header("Form Input")]
    [SerializeField] private TextMeshProUGUI ipLabel;
    [SerializeField] private TMP_InputField portInput;
    [SerializeField] private TMP_InputField jointAddress;

    [Header("Animation & Flow"), SerializeField] private Animator canvasAnimator;

    [SerializeField] private Transform hostButton;
    [SerializeField] private Transform connectedClients;
    [SerializeField] private Transform startButton;

    /// <summary>
    /// Mirrors the animator flag so OpenPanel and ClosePanel only set it when the state changes;
    /// Toggle reads it to pick which one to call.
    /// </summary>
    private bool open;

    private UnityEngine.Localization.SmartFormat.Extensions.PersistentVariablesSource _localizationSource;

    void Start()
    {
        ipLabel.text = "127.0.0.1";
    }

    private void Awake()
    {
        _localizationSource = UnityEngine.Localization.Settings.LocalizationSettings.StringDatabase.SmartFormatter.GetSourceExtension
            <UnityEngine.Localization.SmartFormat.Extensions.PersistentVariablesSource>();
    }

    public void MakeJointAddress()
    {
        jointAddress.text = ipLabel.text + ":" + portInput.text;
    }

    public void Toggle()
    {
        if (open)
        {
            ClosePanel();
        }
        else
        {
            OpenPanel();
        }
    }

    public void OpenPanel()
    {
        if (!open)
        {
            canvasAnimator.SetBool("HostPanelOpen", true);
            open = true;
        }
    }

    public void ClosePanel()
    {
        if (open)
        {
            canvasAnimator.SetBool("HostPanelOpen", false);
            open = false;
        }
    }

    public void HostGame()
    {
        // Call MultiplayerManager for actual hosting
        Singleton<MultiplayerManager>.Instance.StartHost(Int32.Parse(portInput.text));

        // These UI changes happen only if Int32.Parse and StartHost return without throwing; an
        // empty or non-numeric port throws first.
        connectedClients.gameObject.SetActive(true);
        hostButton.gameObject.SetActive(false);

        startButton.gameObject.SetActive(true);

        Singleton<MultiplayerManager>.Instance.ConnectedPlayerCount.Subscribe(x =>
        {
        }).AddTo(this);

        // The button is already active, so the coroutine only has to raise its alpha.
        StartCoroutine(Appear(startButton.GetComponent<Image>()));
    }

    // Used to fade in start game button
    IEnumerator Appear(Image image)
    {
        float alpha = 0f;

        // Alpha grows by 5 per second, so at 60 fps each frame adds about 0.083 and the loop runs
        // 12 frames, roughly 0.2 seconds.
        while (alpha < 0.95f)
        {
            image.color = new Color(image.color.r, image.color.g, image.color.b, alpha);
            alpha += 5f * Time.deltaTime;
            yield return null;
        }

        // Snaps to full opacity, because the last step can end anywhere at or just above 0.95.
        image.color = new Color(image.color.r, image.color.g, image.color.b, 1f);
    }
}
