/*
 * Keeps a single persistent console of command slot items and mirrors their key bindings into
 * InputManager's command key tables. Each late frame it sends OnKeypress to every slot whose key
 * is pressed. PopulateCommandKeys must run after the slots change, because LateUpdate looks up
 * both tables by slot name.
 */
using UnityEngine;

[System.Serializable]
public class CommandConsole : MonoBehaviour {
    public Item[] slots;
    private Item consumeItem;


    public static CommandConsole current;     //reference to running console

    private bool didInstantiate;

	public void Awake() {
	    // A second console destroys itself, so the first stays current across scene loads.
	    if(current) {
	        Object.Destroy(gameObject);
	    }
	    else {
            current = this;
            DontDestroyOnLoad(this.gameObject);
            DontDestroyOnLoad(this);

            //sort the slot items
            System.Array.Sort(slots, new CompareItemType());
        }
	}


    public void PopulateCommandKeys() {
        InputManager.commandKeys.Clear();
        InputManager.altCommandKeys.Clear();

        for(int i = 0; i < slots.Length; i++) {
            if(!slots[i]) continue;

            if(slots[i].key != KeyCode.None) {
                InputManager.commandKeys.Add(slots[i].name, slots[i].key);
                // Every slot with a primary key also gets an alt entry, set to None if unset, so
                // both tables hold the same names. Names must be unique, because Dictionary.Add
                // throws on a repeated key.
                if(slots[i].altKey != KeyCode.None) InputManager.altCommandKeys.Add(slots[i].name, slots[i].altKey);
                else InputManager.altCommandKeys.Add(slots[i].name, KeyCode.None);
            }
        }
    }


    //clone all consumables so that unlimited copies can exist in distant loaded scenes (inventory loads them via reference)
    public void InstantiateItems() {
        // Runs once, so later calls keep the existing clones instead of cloning the clones.
        if(didInstantiate) return;

        didInstantiate = true;

        //instantiate items
        for(int i = 0; i < slots.Length; i++) {
            Item item = slots[i];

            if(!item) continue;

            Item sp = (Item)Instantiate(item);
            sp.name = item.name;                    //instantiate adds "(Clone)"
            sp.transform.parent = this.transform;

            slots[i] = sp;
        }
    }

    public void LateUpdate() {
        //ignore if its a cutscene
        if(CutScene.current) return;

        if(!Zigfrak.game || !Zigfrak.player) return;

        //deal with queued consumes
        if(consumeItem) {
            consumeItem.ConsumeFromInventory(Zigfrak.playerInventory);
            consumeItem = null;
        }

        //bail if no input
        if(!Input.anyKey) return;

        //send update messages if input received
        for(int i = 0; i < slots.Length; i++) {
            if(!slots[i]) continue;
            if(slots[i].key == KeyCode.None) continue;

            // Hold keys fire on every frame the key is down; the others fire only on the frame it
            // is pressed.
            if(slots[i].holdKey) {
                if(Input.GetKey(InputManager.commandKeys[slots[i].name]) || Input.GetKey(InputManager.altCommandKeys[slots[i].name])) {
                    slots[i].SendMessage("OnKeypress", null, SendMessageOptions.DontRequireReceiver);
                }
            }
            else {
                if(Input.GetKeyDown(InputManager.commandKeys[slots[i].name]) || Input.GetKeyDown(InputManager.altCommandKeys[slots[i].name])) {
                    slots[i].SendMessage("OnKeypress", null, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
    }
}
