using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GDPRTool
{
    public partial class Attributes : Form
    {
        private Entity TheEntity;
        private List<EntityProperty> SortedProperties;

        public Attributes(Entity nEntity)
        {
            InitializeComponent();
            TheEntity = nEntity;
            this.Text = TheEntity.DisplayName + " Erasure Policy";
            nudRetention.Value = TheEntity.ErasurePolicy;
            SortedProperties = new List<EntityProperty>(TheEntity.Properties);
            SortedProperties.Sort(EntityProperty.SortByDisplayName);
            foreach (EntityProperty myP in SortedProperties)
            {
                clbProperties.Items.Add(myP.DisplayName, myP.ShouldErase);
            }
            // Attached once the list is filled, since adding a ticked item raises ItemCheck.
            clbProperties.ItemCheck += new ItemCheckEventHandler(clbProperties_ItemCheck);
        }

        private void clbProperties_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // A property that cannot be erased keeps its setting.
            if (!SortedProperties[e.Index].CanErase) e.NewValue = e.CurrentValue;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            // Only the Entity is changed here; the policy is written to the database by Save.
            TheEntity.ErasurePolicy = (int)nudRetention.Value;
            for (int i = 0; i < SortedProperties.Count; i++)
            {
                SortedProperties[i].ShouldErase = clbProperties.GetItemChecked(i);
            }
            this.DialogResult = DialogResult.OK;
        }
    }
}
