/*
 * Lets an owner register a group of LinkedListNode references in a manager's shared list so they
 * can be unlinked together. LinkManager hands out root nodes whose value holds null.
 * LinkManagerItem inserts each added node directly after its own root. RemoveLink and ClearLinks
 * take nodes out of both their own lists and the shared list, and drop the root once no links
 * remain.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public struct LinkManagerItem<T> where T : class // LinkedListNode<T> 객체는 인스턴스화하지 못하므로 struct로 선언하였다.
{
    private LinkManager<T> manager;
    LinkedListNode<LinkedListNode<T>> root;
    int linkCount;
    public LinkManagerItem(LinkManager<T> manager)
    {
        this.manager = manager;
        root = null;
        linkCount = 0;
    }
    public void Reset()
    {
        manager = null;
        root = null;
        linkCount = 0;
    }
    public int GetLinkCount()
    {
        return linkCount;
    }

    /// <summary>
    /// The root is created lazily on the first added link, using the manager passed to the
    /// constructor.
    /// </summary>
    public void AddLink(LinkedListNode<T> link)
    {
        if (root == null)
        {
            // 최초 link를 추가할 때, GraphicMesh manager에 linkedList root를 생성한다.
            root = manager.CreateRoot();
        }
        // Each new link goes directly after the root, so an item's links follow its root with the
        // newest first.
        root.List.AddAfter(root, link);
        linkCount++;
    }

    public void RemoveLink(LinkedListNode<T> link)
    {
        if (root == null)
            return;

        // The scan ends at the end of the list, or at the first entry whose held node belongs to
        // no list, such as another item's root value, which is never added to any list.
        for (LinkedListNode<LinkedListNode<T>> linkNode = root.Next;
            linkNode != null && linkNode.Value.List != null;
            linkNode = linkNode.Next)
        {
            if (linkNode.Value == link)
            {
                link.List.Remove(link);
                root.List.Remove(linkNode);
                linkCount--;
                break;
            }
        }

        if (linkCount == 0)
        {
            // to release GraphicMesh
            root.List.Remove(root);
            root = null;
        }
    }

    public void ClearLinks()
    {
        if (root == null)
            return;

        LinkedList<LinkedListNode<T>> list = root.List;
        LinkedListNode<LinkedListNode<T>> nextNode;
        for (LinkedListNode<LinkedListNode<T>> linkNode = root.Next;
            linkNode != null && linkNode.Value.List != null;
            linkNode = nextNode)
        {
            nextNode = linkNode.Next;
            linkNode.Value.List.Remove(linkNode.Value);
            list.Remove(linkNode);
        }
        list.Remove(root);

        root = null;
        linkCount = 0;
    }
}

public class LinkManager<T> where T : class // Developer must preserve reference of created LinkedListNode for avoiding GC
{
    LinkedList<LinkedListNode<T>> list;
    public LinkManager()
    {
        list = new LinkedList<LinkedListNode<T>>();        
    }
    public LinkedListNode<LinkedListNode<T>> CreateRoot()
    {
        LinkedListNode<T> rootValue = new LinkedListNode<T>(null);
        return list.AddLast(rootValue);
    }
}
