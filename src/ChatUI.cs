/*
 * Shows a chat panel and lets the player type with Y, send with Enter and cancel with Escape,
 * fading the panel out when nothing happens. Each frame Update advances an idle timer and handles
 * typing. It then moves keyboard focus and player control between chat and game, redraws when
 * NetChat reports new messages, and sets the alphas from the timer. A sent message is added to the
 * local NetChat list before it goes over the network, so the sender sees it at once.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ChatUI : MonoBehaviour
{
    /// <summary>
    /// Seconds since the last chat activity, in unscaled time; below TimeToShow the panel is fully
    /// shown.
    /// </summary>
    private float focusTime;
    private const float TimeToShow = 10f;
    private const float FadeTime = 4f;

    /// <summary>
    /// Copied from typing in LateUpdate, so it holds the typing state as of the end of the latest
    /// frame.
    /// </summary>
    public static bool WasTyping = false;
    public bool typing;
    public CanvasGroup canvasGroup;
    public CanvasGroup inputFieldCanvasGroup;
    public Text placeholder;
    public Text chatList;
    public InputField chatInput;

    void OnEnable()
    {
        // Outside menus the chat is kept only in multiplayer; otherwise its whole GameObject is
        // removed.
        if (!GameManager.InMenu && !NetworkManager.IsMultiplayer)
        {
            Destroy(this.gameObject);
        }
        else
        {
            chatList.text = string.Empty;
            chatInput.text = string.Empty;
            focusTime = TimeToShow;

            if (!placeholder.enabled)
            {
                placeholder.enabled = true;
            }
        }
    }

    void OnDestroy()
    {
        WasTyping = false;
    }

    void Start()
    {
        NetChat.ClearNotifications();
        ChatUpdated();
    }

    void Update()
    {
        focusTime += Time.unscaledDeltaTime;

        if(LoadingScreen.IsShowing())
        {
            return;
        }

        if(!NetworkManager.IsMultiplayer)
        {
            typing = false;
            return;
        }
        else
        {
            if (!typing && Input.GetKeyUp(KeyCode.Y))
            {
                typing = true;

            }
            else if (typing && Input.GetKeyDown(KeyCode.Escape))
            {
                chatInput.text = string.Empty;
                typing = false;
            }
            else if (typing)
            {
                if(Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Return))
                {
                    // Whitespace-only input is not sent, but the field is still cleared and typing
                    // ends.
                    string message = chatInput.text.Trim();

                    if(!string.IsNullOrEmpty(message))
                    {
                        NetChat.AddChatMessage(GameManager.GetUsername(), message);
                        NetworkManager.SendChatMessage(message);
                    }
                    
                    chatInput.text = string.Empty;
                    typing = false;
                }
            }
        }

        if (typing)
        {
            focusTime = 0f;
            PTTRPlayer.CanControl = false;

            if (EventSystem.current.currentSelectedGameObject != chatInput.gameObject)
            {
                EventSystem.current.SetSelectedGameObject(chatInput.gameObject);
            }

            if(placeholder.enabled)
            {
                placeholder.enabled = false;
            }
        }
        else
        {
            // In an arena, control is handed back only once combat has started.
            if(!GameManager.IsArena || Arena.CombatStarted)
            {
                PTTRPlayer.CanControl = true;
            }

            if (EventSystem.current.currentSelectedGameObject == chatInput.gameObject)
            {
                EventSystem.current.SetSelectedGameObject(null);
            }

            if(!placeholder.enabled)
            {
                placeholder.enabled = true;
            }
        }

        if (NetChat.ChatUpdated)
        {
            ChatUpdated();
            NetChat.ChatUpdated = false;
        }

        // Clamping to one second below TimeToShow keeps the panel fully visible while paused.
        if(GameManager.Paused && focusTime > TimeToShow - 1f)
        {
            focusTime = TimeToShow - 1f;
        }

        if (focusTime < TimeToShow)
        {
            if(canvasGroup.alpha < 1f)
            {
                canvasGroup.alpha = 1f;
                inputFieldCanvasGroup.alpha = 1f;
            }
        }
        else if(focusTime < TimeToShow + FadeTime)
        {
            // Linear fade; e.g. focusTime 12 gives alpha 1 - 2/4 = 0.5 and input alpha 0.75, so
            // the input field never drops below half.
            canvasGroup.alpha = 1f - ((focusTime - TimeToShow) / FadeTime);
            inputFieldCanvasGroup.alpha = 0.5f + (canvasGroup.alpha * 0.5f);
        }
        else if(canvasGroup.alpha > 0f)
        {
            canvasGroup.alpha = 0f;
            inputFieldCanvasGroup.alpha = 0.5f;
        }
    }

    private void LateUpdate()
    {
        WasTyping = typing;
    }

    void ChatUpdated()
    {
        // Each redraw resets the timer, so a new message brings the panel back; only the latest 15
        // entries are shown.
        focusTime = 0f;
        chatList.text = NetChat.ChatMessagesAsString(15);
    }
}
