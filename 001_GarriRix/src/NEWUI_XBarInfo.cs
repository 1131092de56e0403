/*
 * Builds a two-level input picker for a Media Center UI. UpdateInfo runs once from the
 * constructor. It sorts the capture sources into composite and S-Video categories, drops any
 * category left empty, and keeps parallel lists of display names and source indexes. The UI sets
 * MainMenuChosen with a category name: a category with one input is routed at once, while one with
 * several shows a submenu whose pick arrives through SubMenuChosen. Both paths end in the
 * XBarIndex setter, which routes output pin 0 and raises change notifications.
 */
using System;
using System.Collections;
using Microsoft.MediaCenter.UI;

namespace GarriRix
{
    /// <summary>
    /// Two-level menu model: a category list and a submenu of inputs for each category. A choice is
    /// turned into the crossbar source index held in XBarIndex, and the card's output pin 0 is
    /// routed to it.
    /// </summary>
    public class NEWUI_XBarInfo:ModelItem
    {
        /// <summary>
        /// Number of categories still present; UpdateInfo lowers it when a category has no inputs
        /// and rebuilds the arrays below to match.
        /// </summary>
        private int numCategory = 2;
        /// <summary>
        /// Per category, the submenu display names; after UpdateInfo each list ends with an extra
        /// "Cancel" entry that has no index.
        /// </summary>
        private ArrayList[] SourceStringArray;
        /// <summary>
        /// Per category, crossbar source indexes in the same order as the display names, so
        /// position k of one matches position k of the other.
        /// </summary>
        private ArrayList[] SourceIndexArray;
        private ArrayList SourceCategoryShowString;
        /// <summary>
        /// Uppercase substrings matched against connector type names, kept in step with
        /// SourceCategoryShowString through removals.
        /// </summary>
        private ArrayList SourceCategoryString;
        private int FocusCategory;
        private string mainmenuchosen;
        private bool isSubMenuVisible;
        public NEWUI_XBarInfo()
        {
            SourceStringArray = new ArrayList[numCategory];
            SourceIndexArray = new ArrayList[numCategory];
            for (int i = 0; i < numCategory; ++i)
            {
                SourceStringArray[i] = new ArrayList();
                SourceIndexArray[i] = new ArrayList();
            }
            SourceCategoryShowString = new ArrayList();
            SourceCategoryString = new ArrayList();
            SourceCategoryShowString.Add("Composite Video");
            SourceCategoryShowString.Add("S-Video");
            SourceCategoryString.Add("COMPOSITE");
            SourceCategoryString.Add("S-VIDEO");
            UpdateInfo();
        }

        /// <summary>
        /// Static, so the selected index is shared by every instance; UpdateInfo picks a default
        /// composite input only while it is still 0.
        /// </summary>
        private static int xbarIndex;
        public int XBarIndex
        {
            get { return xbarIndex; }
            set
            {
                xbarIndex = value;
                // Routing happens on every assignment, including the default set during
                // UpdateInfo, and before the notification is raised.
                Root.averGraphAPI.setRoutePin(0, xbarIndex, true);
                FirePropertyChanged("XBarIndex");
            }
        }

        public string MainMenuChosen
        {
            get { return mainmenuchosen; }
            set
            {
                FocusCategory = GetChosen(value, SourceCategoryShowString);
                // An index count of 1 routes straight away and more than 1 opens the submenu; the
                // counts exclude Cancel, which lives only in the name list.
                if (SourceIndexArray[FocusCategory].Count == 0)
                {
                    return;
                }
                if (FocusCategory != -1)
                {
                    mainmenuchosen = value;
                    if (SourceIndexArray[FocusCategory].Count > 1)
                    {
                        FirePropertyChanged("MainMenuChosen");
                        FirePropertyChanged("SubMenuOptions");
                        IsSubMenuVisible = true;
                    }
                    else if (SourceIndexArray[FocusCategory].Count == 1)
                    {
                        // For example, a composite category whose index list is [3] sets XBarIndex
                        // to 3 without showing a submenu.
                        XBarIndex = (int)SourceIndexArray[FocusCategory][0];
                        FirePropertyChanged("MainMenuOKChosenIndex");
                    }
                }
            }
        }
        public int MainMenuOKChosenIndex
        {
            get { return FocusCategory; }
        }
        public string SubMenuChosen
        {
            get { return mainmenuchosen; }
            set
            {
                // Cancel leaves routing and the focused category unchanged.
                if (value == "Cancel")
                    return;
                // Display names precede Cancel in the same order as SourceIndexArray, so chosen
                // indexes it directly; "S-Video 2" at position 1 picks the second stored index.
                int chosen = GetChosen(value, SourceStringArray[FocusCategory]);
                if (chosen != -1)
                {
                    XBarIndex = (int)SourceIndexArray[FocusCategory][chosen];
                    FirePropertyChanged("MainMenuOKChosenIndex");
                }
            }
        }
        /// <summary>
        /// Linear, case-sensitive exact match that returns the first matching position or -1.
        /// </summary>
        protected int GetChosen(string str, ArrayList strList)
        {
            for (int i = 0; i < strList.Count; ++i)
            {
                if (str == strList[i].ToString())
                    return i;
            }
            return -1;
        }
        public bool IsSubMenuVisible
        {
            get { return isSubMenuVisible; }
            set
            {
                isSubMenuVisible = value;
                FirePropertyChanged("IsSubMenuVisible");
            }
        }
        public IList SubMenuOptions
        {
            get
            {
                // Returns the live list, Cancel entry included, for the category last set by
                // MainMenuChosen.
                return SourceStringArray[FocusCategory];
            }
        }
        public string SubMenuLeft
        {
            get
            {
                return "Parent, 0.40";
            }
        }
        public string SubMenuTop
        {
            get
            {
                // Vertical placement string picked by the focused category; any other value falls
                // back to 0.2.
                switch (FocusCategory)
                {
                    case 0:
                        return "Parent, 0.20";
                    case 1:
                        return "Parent, 0.39";
                    case 2:
                        return "Parent, 0.63";
                    default:
                        return "Parent, 0.2";
                }
            }
        }
        // 获取图像源信息
        protected void UpdateInfo()
        {
            try
            {
                int sourceCout = Root.averGraphAPI.getVideoSourceCount();
                for (int i = 0; i < numCategory; ++i)
                {
                    SourceStringArray[i].Clear();
                }
                long sourceType;
                string name, showName;
                // Sources are scanned from index 1, so index 0 is never listed or chosen as the
                // default.
                for (int i = 1; i < sourceCout; i++)
                {
                    Root.averGraphAPI.getVideoSourceName(i, out sourceType);
                    name = XBarInfo.getTypeName((CrossbarSourceType)sourceType);
                    // Type names come from XBarInfo.getTypeName; for example, "Video Composite"
                    // uppercased contains COMPOSITE.
                    if (name.ToUpper().Contains("COMPOSITE") && XBarIndex == 0)
                    {
                        XBarIndex = i;
                    }
                    // Component inputs are filed under the second category before the generic
                    // match, with a fixed name and no number.
                    if (name.ToUpper().Contains("YRYBY"))
                    {
                        showName = "Y-Pb-Pr";
                        SourceStringArray[1].Add(showName);
                        SourceIndexArray[1].Add(i);
                        continue;
                    }
                    for (int j = 0; j < numCategory; ++j)
                    {
                        if (name.ToUpper().Contains(SourceCategoryString[j].ToString()))
                        {
                            // Numbers follow the current list length, so the second composite
                            // input becomes "Composite Video 2".
                            showName = SourceCategoryShowString[j] + " " + (SourceStringArray[j].Count + 1);
                            SourceStringArray[j].Add(showName);
                            SourceIndexArray[j].Add(i);
                            break;
                        }
                    }
                }
                // Walks backward so RemoveAt keeps valid positions; with no S-Video or component
                // inputs, numCategory ends at 1 and only the composite lists remain.
                for (int i = numCategory - 1; i >= 0; --i)
                {
                    if (SourceStringArray[i].Count == 0)
                    {
                        ArrayList[] tempStrArray = (ArrayList[])SourceStringArray.Clone();
                        ArrayList[] tempIndexArray = (ArrayList[])SourceIndexArray.Clone();
                        SourceStringArray = new ArrayList[--numCategory];
                        SourceIndexArray = new ArrayList[numCategory];
                        int index = 0;
                        for (int j = 0; j < tempStrArray.Length; j++)
                            if (j != i)
                            {
                                SourceStringArray[index] = tempStrArray[j];
                                SourceIndexArray[index++] = tempIndexArray[j];
                            }
                        SourceCategoryShowString.RemoveAt(i);
                        SourceCategoryString.RemoveAt(i);
                    }
                }
                for (int i = 0; i < numCategory; ++i)
                {
                    // Cancel is added only to the name lists, which makes each one entry longer
                    // than its index list.
                    SourceStringArray[i].Add("Cancel");
                }
            }
            catch (Exception)
            {
                // Any failure stops the build where it is, which can leave the lists partly filled
                // and without Cancel entries.
                return;
            }
        }
        public void ExitPlugin()
        {
            Root.exitPlugIn();
        }
        public IList SourceCategory
        {
            get
            {
                return SourceCategoryShowString;
            }
        }
    }
}
