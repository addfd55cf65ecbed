using System.Collections.Generic;
using UnityEngine;

public class MagicBag<T>
{
    private T[] elements;
    private List<T> elementBag;
    private T lastPickedElement;

    public MagicBag(params T[] elements)
    {
        SetNewElements(elements);
    }

    public T Pick()
    {
        // On single case, just return the element
        if(elements.Length == 1)
        {
            return elements[0];
        }

        // If needed, create a new list of elements to shuffle
        if(elementBag.Count == 0)
        {
            elementBag.AddRange(elements);
            // On next shuffle, we won't pick the latest picked element
            elementBag.Remove(lastPickedElement);
        }

        int randomIndex = Random.Range(0, elementBag.Count);
        lastPickedElement = elementBag[randomIndex];

        // Remove the element so it won't show 2x until the entire list is cycled
        elementBag.Remove(lastPickedElement);

        return lastPickedElement;
    }

    public void SetNewElements(T[] elements)
    {
        this.elements = elements;
        elementBag = new List<T>(elements);
        lastPickedElement = this.elements[0];
    }

    public int Count => elements.Length;
}
