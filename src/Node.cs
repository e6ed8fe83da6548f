using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;

// script that belongs to all nodes in that background partical.
public class Node : MonoBehaviour
{
    private RectTransform rectTransform;
    // stores speed values, so that the GameObject can change its position based on it's speed
    private float xSpeed;
    private float ySpeed;
    private float zSpeed;
    // variables used in order to spawn lines.
    [SerializeField]
    private GameObject linePrefap = null;
    // contains the other GameObjects that have connection to this GameObject
    private Dictionary<GameObject, LineRenderer> connections;
    private float speed = 0.1f;
    private void Start()
    {
        connections = new Dictionary<GameObject, LineRenderer>();
        rectTransform = GetComponent<RectTransform>();
        RandomDirection();
    }
    private void Update()
    {
        MoveRandomly();
        UpdateLine();
    }
    // used to add connections to this node.
    public bool AddConnection(GameObject connectedNode)
    {
        if (!connections.ContainsKey(connectedNode))
        {
            LineRenderer line = CreateLine(connectedNode);
            connections.Add(connectedNode, line);
            return true;
        }

        return false;
    }
    // used to remove connections between this GameObject and others.

    public bool RemoveConnection(GameObject connectedNode)
    {
        if (connections.ContainsKey(connectedNode))
        {
            Destroy(connections[connectedNode].gameObject);
            connections.Remove(connectedNode);
            return true;
        }
        return false;
    }
    // This method changes the current position of the GameObject.
    void MoveRandomly()
    {

        if (ySpeed == 0 && xSpeed == 0)
        {
            print("Iam not moving");
        }
        rectTransform.position = new Vector3(rectTransform.position.x + xSpeed, rectTransform.position.y + ySpeed
           , rectTransform.position.z + zSpeed);
        CheckBoundries();
    }
    // This method generates a random number that will then be used to change the direction of the GameObject.
    void RandomDirection()
    {

        int randomDirection = Random.Range(0, 6);
        int sign1 = Random.Range(0, 2);
        int sign2 = Random.Range(0, 2);
        int sign3 = Random.Range(0, 2);
        sign1 = (sign1 == 0) ? 1 : -1;
        sign2 = (sign2 == 0) ? 1 : -1;
        sign3 = (sign3 == 0) ? 1 : -1;


        xSpeed = ((randomDirection == 0 || randomDirection == 2 )
            || (randomDirection == 3 || randomDirection == 5)) ? speed * sign1 : 0;
        ySpeed = (randomDirection == 1 || randomDirection == 2 || randomDirection == 4 || randomDirection == 5) ? speed * sign2 : 0; 
        zSpeed = (randomDirection == 3 || randomDirection == 4 || randomDirection == 5) ? speed * sign3 : 0;
    }
    // method used to create a line renderer.
    private LineRenderer CreateLine(GameObject otherNode)
    {
        GameObject lineObject;
        LineRenderer line;
        string nodeName = "line";
        if (linePrefap == null)
        {
            lineObject = new GameObject(nodeName);
            lineObject.AddComponent(typeof(LineRenderer));
            line = lineObject.GetComponent<LineRenderer>();
            line.material = new Material(Shader.Find("Sprites/Default"));
            line.startColor = line.endColor = SmallWorldBackground.lineColor;
            line.startWidth = line.endWidth = SmallWorldBackground.lineWidth;
        }
        else
        {
            lineObject = Instantiate(linePrefap);
            lineObject.name = nodeName;
            line = lineObject.GetComponent<LineRenderer>();
        }

        line.SetPosition(0, new Vector3(rectTransform.position.x, rectTransform.position.y, -5));
        RectTransform lineTransform = otherNode.GetComponent<RectTransform>();
        line.SetPosition(1, new Vector3(lineTransform.position.x, lineTransform.position.y, -5));
        lineObject.transform.parent = SmallWorldBackground.linesParent.transform;
        return line;
    }
    // method to update the positions of the line renderers
    void UpdateLine()
    {
        foreach (GameObject otherNode in connections.Keys)
        {
            if (otherNode != null)
            {

                LineRenderer line;
                connections.TryGetValue(otherNode, out line);
                RectTransform lineTransform = otherNode.GetComponent<RectTransform>();
                if (line != null)
                {
                    line.SetPosition(0, new Vector3(rectTransform.position.x, rectTransform.position.y, rectTransform.position.z));
                    line.SetPosition(1, new Vector3(lineTransform.position.x, lineTransform.position.y, lineTransform.position.z));
                }

                float distance = DistanceBetweenTwo(new Vector2(rectTransform.position.x, rectTransform.position.y),
                    new Vector2(lineTransform.position.x, lineTransform.position.y));
                float consistLineWidth = distance / SmallWorldBackground.lineRange;
                consistLineWidth = (distance > SmallWorldBackground.lineRange) ? 0.1f : consistLineWidth;
                line.startWidth = line.endWidth = SmallWorldBackground.lineWidth * (consistLineWidth);

            }
            
        }
    } 
    // method that checks if the GameObject is outside of certain range if yes, it changes its position.
    private void CheckBoundries()
    {
        if (rectTransform.localPosition.x < SmallWorldBackground.minXValue || rectTransform.localPosition.x > SmallWorldBackground.maxXValue ||
            rectTransform.localPosition.y < SmallWorldBackground.minYValue || rectTransform.localPosition.y > SmallWorldBackground.maxYValue ||
            rectTransform.localPosition.z < SmallWorldBackground.minZValue || rectTransform.localPosition.z > SmallWorldBackground.maxZValue)
        {
            SmallWorldBackground.ChangeNodePosition(gameObject);

        }
    }

    private float DistanceBetweenTwo(Vector2 firstPosition, Vector2 secPosition)
    {
        return Mathf.Sqrt(Mathf.Pow(firstPosition.x - secPosition.x, 2) + Mathf.Pow(firstPosition.y - secPosition.y, 2));
    }
}
