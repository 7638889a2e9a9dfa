/*
 * Holds a named group of Selectables together with the object that was selected when the group was
 * created.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

public class HoverFreezeLayer {

    public HoverFreezeLayer (string key, GameObject lastSelected, List<Selectable> listSelectable) { 
	
        this.key = key;
        this.listSelectable = listSelectable;
        this.lastSelected = lastSelected;

        // listAll is per instance and set only here, so it starts null and ends as listSelectable
        // without duplicates, e.g. [a, b, a] gives [a, b].
        if (listAll == null)
        {
            listAll = new List<Selectable>();
        }

        foreach (var t in listSelectable)
        {
            if (!listAll.Contains(t))
            {
                listAll.Add(t);
            }
        }
    }

    public string key { get; private set; }

    public GameObject lastSelected;

    public List<Selectable> listSelectable { get; private set; }

    public List<Selectable> listAll { get; private set; }

}
