/*
 * Interaction target: Interact with an actor id and a parameter, StopInteraction, and an instant
 * flag.
 */
using pellavel;

namespace rpg.location {
    public interface IInteractable {
        bool instant { get; }
        void Interact(string actorLOID, object param);
        void StopInteraction(string actorLOID);
    }
}
