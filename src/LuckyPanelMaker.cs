/*
 * Rebuilds a horizontal row of pages under this object on each MakeMe call, spacing copies of
 * pagePrefab pageDistance apart along x and letting the DrawPanelsOneAt callback fill each page's
 * child objects.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays out pages side by side under itself, itemPageTotal items a page, and hands each page's
/// panels (the direct children of pagePrefab) to DrawPanelsOneAt.
/// </summary>
public class LuckyPanelMaker : MonoBehaviour {
    public Action<int, GameObject[]> DrawPanelsOneAt;
    public int itemTotal = 0;
    public int itemPageTotal = 3;
    public float areaPanelHeight = 500f;
    public float pageDistance = 1080f;
    public GameObject pagePrefab;

    List<GameObject> pages = new List<GameObject>();

    public void MakeMe() {
        // Old pages are removed first, so calling MakeMe again replaces the row instead of adding
        // to it.
        foreach (var tmpPage in pages) {
            Destroy(tmpPage);
        }
        pages.Clear();

        // Rounds up: 7 items at 3 a page gives (7+2)/3 = 3 pages; 0 items gives none.
        // itemPageTotal must be above zero.
        int tmpPageTotal = (itemTotal + itemPageTotal - 1) / itemPageTotal;
        for (int i = 0; i < tmpPageTotal; i++) {
            GameObject tmpPage = Instantiate(pagePrefab);
            tmpPage.name = "Page" + i.ToString();
            tmpPage.transform.SetParent(transform, false);
            tmpPage.transform.localPosition = new Vector3(i * pageDistance, 0);
            pages.Add(tmpPage);

            // Panels keep the prefab's child order, so array index j is the j-th child.
            var tmpPanels = new GameObject[tmpPage.transform.childCount];
            for (int j = 0; j < tmpPanels.Length; j++) {
                tmpPanels[j] = tmpPage.transform.GetChild(j).gameObject;
            }
            if (DrawPanelsOneAt != null) {
                DrawPanelsOneAt(i, tmpPanels);
            }
        }
    }
}
