/*
 * Lets a TextMeshPro UI text run a callback when one of its links is clicked. Awake finds the text
 * and its parent canvas and picks the camera used for hit tests. SetLinkPressedAction maps link
 * indices to callbacks. A press over a link darkens it and remembers it; the release runs the
 * callback of whatever registered link is under the pointer, then restores the remembered link's
 * color.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using System;
using System.Collections.Generic;

public class LinkSelector : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    Dictionary<int, Action> OnLinkPressed;
    TextMeshProUGUI m_TextMeshPro;
    Canvas m_Canvas;
    Camera m_Camera;

    private void Awake()
    {
        m_TextMeshPro = gameObject.GetComponent<TextMeshProUGUI>();
        m_Canvas = gameObject.GetComponentInParent<Canvas>();

        // Without a parent canvas there is no camera to hit-test with, so the component disables
        // itself.
        if(m_Canvas == null)
        {
            enabled = false;
            return;
        }

        // Overlay canvases are hit-tested in screen space with no camera; other render modes use
        // the canvas's world camera.
        if (m_Canvas.renderMode == RenderMode.ScreenSpaceOverlay)
            m_Camera = null;
        else
            m_Camera = m_Canvas.worldCamera;
    }

    public void SetLinkPressedAction(Action onLinkPressed, int linkIndex = 0)
    {
        gameObject.SetActive(false);

        if(OnLinkPressed == null)
        {
            OnLinkPressed = new Dictionary<int, Action>();
        }

        // Registering an index that already has a callback replaces it.
        if(OnLinkPressed.ContainsKey(linkIndex))
        {
            OnLinkPressed[linkIndex] = onLinkPressed;
        }
        else
        {
            OnLinkPressed.Add(linkIndex, onLinkPressed);
        }

        gameObject.SetActive(true);
    }

    bool linkDepressed;
    TMP_LinkInfo lastLinkDepressed;
    public void OnPointerDown(PointerEventData eventData)
    {
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(m_TextMeshPro, Input.mousePosition, m_Camera);
        if (linkIndex != -1)
        {
            TMP_LinkInfo linkInfo = m_TextMeshPro.textInfo.linkInfo[linkIndex];
            linkDepressed = true;
            lastLinkDepressed = linkInfo;
            SetLinkColor(linkInfo, true);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (!linkDepressed)
            return;

        int linkIndex = TMP_TextUtilities.FindIntersectingLink(m_TextMeshPro, Input.mousePosition, m_Camera);
        // A release over no link, or over an index with no callback, runs nothing but still
        // restores the color.
        if (linkIndex != -1 && OnLinkPressed != null && OnLinkPressed.ContainsKey(linkIndex))
        {
            OnLinkPressed[linkIndex]();
        }

        SetLinkColor(lastLinkDepressed, false);
        linkDepressed = false;
    }

    void SetLinkColor(TMP_LinkInfo linkInfo, bool pressed)
    {
        Color color = linkInfo.color;
        if (pressed)
        {
            // Darkens each channel by 0.25, so a color of (0.5, 0.5, 1) becomes (0.25, 0.25,
            // 0.75).
            color.r -= 0.25f;
            color.g -= 0.25f;
            color.b -= 0.25f;
        }

        UIVertex[] uiVertices = m_TextMeshPro.textInfo.meshInfo.uiVertices;

        // Each visible character is a quad of four vertices starting at vertexIndex; invisible
        // characters have no quad and are skipped.
        for (int i = 0; i < linkInfo.characterCount; i++)
        {
            var characterInfo = m_TextMeshPro.textInfo.characterInfo[linkInfo.firstCharacterIndex + i];
            if (!characterInfo.isVisible)
                continue;

            int index = characterInfo.vertexIndex;

            uiVertices[index + 0].color = color;
            uiVertices[index + 1].color = color;
            uiVertices[index + 2].color = color;
            uiVertices[index + 3].color = color;
        }

        m_TextMeshPro.canvasRenderer.SetVertices(uiVertices, uiVertices.Length);
    }
}
