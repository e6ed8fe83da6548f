/*
 * Converts a click on this UI rectangle into the rectangle's local coordinates and moves a node
 * there through the SmallWorldBackground, which SetSmallWorldinstance must have set before the
 * first click.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class MouseNodesCreator : MonoBehaviour,IPointerClickHandler
{
   private SmallWorldBackground smallWordBackGround;
   public void SetSmallWorldinstance(SmallWorldBackground smallWordBackGround)
   {
       this.smallWordBackGround = smallWordBackGround;    
   }
   void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
   {
       Vector2 localPosition;

       RectTransformUtility.ScreenPointToLocalPointInRectangle(
           this.gameObject.GetComponent<RectTransform>(), 
           eventData.position, 
           this.GetComponentInParent<Canvas>().worldCamera,
           out localPosition
       );
       smallWordBackGround.ChangeAnyNodePositionTo(new Vector3(localPosition.x,localPosition.y,0));
   }
}
