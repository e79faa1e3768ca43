/*
 * An interactable element exposes only a read-only string Id.
 */
namespace SelviTor.Client
{
    public interface IInteractableElement
    {
        string Id { get; }
    }
}
