using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// this Method handles the starting background which is that small world, partials moving around by themselves.
public class SmallWorldBackground : MonoBehaviour
{
    // stores the boundaries used to randomly change positions of GameObjects.
    public static float minXValue = -925;
    public static float maxXValue = 925;
    public static float minYValue = -550;
    public static float maxYValue = 450;
    public static float minZValue = -500;
    public static float maxZValue = 1000;
    public static Color lineColor = Color.white;
    public static float lineWidth = 2f;
    public static float lineRange = 40f;
    // these gameObjec variables are meant to be instantiated to create GameObjects for different purposes.
    [Header("GameObjects")]
    [SerializeField]
    private GameObject parentGameObject = null;
    [SerializeField]
    private GameObject node = null;
    [SerializeField]
    private GameObject touchingPanel = null;
    [Header("Basic Variables")]
    [SerializeField]
    private int nodesCount;// the number of GameObjects needed to exist inside the parent GameObject
    [Header ("Other")]
    public static GameObject linesParent = null; // parent GameObject for line renderers
    private List<GameObject> availableNodes; // stores the GameObjects that exist in this parent GameObject
    private void Start()
    {
        // adds a reference to GameObject Lines
        linesParent = new GameObject("Lines");
        // Initializes its position to be (0, 0, 0)
        linesParent.GetComponent<Transform>().position = Vector3.zero;
        availableNodes = new List<GameObject>();
        touchingPanel.AddComponent(typeof(MouseNodesCreator));
        if (touchingPanel.GetComponent<MouseNodesCreator>())
        {
            touchingPanel.GetComponent<MouseNodesCreator>().SetSmallWorldinstance(this);
        }
    }
    private void Update()
    {
        // if any node (GameObject here) is destroyed for, any reason, another node(GameObject here) is Created to keep the background constant and always active.
        if (availableNodes.Count < nodesCount)
        {
            // creates a random position
            Vector3 position = MakeRandomPosition();
            // instantiates the GameObject
            GameObject newNode = Instantiate(node, Vector3.zero, Quaternion.identity, parentGameObject.transform);
            // sets its stored position to the random position
            newNode.GetComponent<RectTransform>().localPosition = position;
            // adds the new GameObject to the available nodes list
            availableNodes.Add(newNode);
            // generates the connections between node and other available nodes
            MakeConnection(newNode);
        }
    }
    // a method used to change an already exisiting GameObject's position to a random position.
    public static void ChangeNodePosition(GameObject node)
    {
        node.GetComponent<RectTransform>().localPosition = MakeRandomPosition();
        
    }
    // a method used to change an already exisiting GameObject's position to any given position.
    public void ChangeAnyNodePositionTo(Vector3 newPosition)
    {

        if (availableNodes.Count > 0)
        {
            availableNodes[Random.Range(0, availableNodes.Count)].GetComponent<RectTransform>().localPosition = newPosition;
        }
    }
    // a method used to generate connections between two nodes
    void MakeConnection(GameObject newNode)
    {
        foreach (GameObject otherNode in availableNodes)
        {
            if (newNode != otherNode)
            {
                otherNode.GetComponent<Node>().AddConnection(newNode);
            }
        }
    }
    // generates a random posiiton which is in the boundaries
    private static Vector3 MakeRandomPosition()
    {
        return new Vector3(Random.Range(minXValue, maxXValue), Random.Range(minYValue, maxYValue), Random.Range(minZValue, maxZValue));
    }

}
