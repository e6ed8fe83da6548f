/*
 * Recolors a Text between a normal color and a hover color as the pointer enters and leaves it.
 * The color is reset to normal on enable and on disable, so a hover color never stays after the
 * object is hidden and shown again.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Photon.Chat.UtilityScripts
{
    /// <summary>
    /// simple colored text button transitions
    /// </summary>
    [RequireComponent(typeof(Text))]
    public class TextButtonTransition : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        private Text _text;

        public Color NormalColor = Color.white;
        public Color HoverColor = Color.black;
        public Selectable Selectable;

        public void Awake()
        {
            _text = GetComponent<Text>();
        }

        public void OnEnable()
        {
            _text.color = NormalColor;
        }

        public void OnDisable()
        {
            _text.color = NormalColor;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // With no Selectable assigned, the text always reacts; with one assigned, hover
            // changes are skipped while it is not interactable.
            if (Selectable == null || Selectable.IsInteractable())
            {
                _text.color = HoverColor;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (Selectable == null || Selectable.IsInteractable())
            {
                _text.color = NormalColor;
            }
        }

    }
}
