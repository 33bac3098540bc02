/*
 * Holds one icon group: its id, its title and a copied list of modifier ids.
 */
using System.Collections.Generic;

public class ModificatorIconData {
    public int id;
    public string title;
    public List<int> list;

    public ModificatorIconData(GameServer.ModificatorIconLibItem libItem) {
        id = libItem.id;
        title = libItem.title;
        list = new List<int>(libItem.list);
    }
}
