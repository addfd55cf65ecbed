public class MagicStack<T>
{
    private T[] elements;
    private int currentIndex;

    public MagicStack(T[] elements)
    {
        this.elements = elements;
    }

    public T Take()
    {
        T result = elements[currentIndex];
        currentIndex = (currentIndex + 1) % (elements.Length);

        return result;
    }

    public void SetNewElements(T[] elements)
    {
        this.elements = elements;
        this.currentIndex = 0;
    }

    public int Count => elements.Length;
}
