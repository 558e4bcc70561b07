public class Node
{
    public string Id { get; set; }
    public string Text { get; set; }
    /// <summary>
    /// Children starts empty and ChildrenVisible starts true, so a new node is an expanded leaf.
    /// </summary>
    public List<Node> Children { get; set; } = new List<Node>();
    public bool ChildrenVisible { get; set; } = true;
}
