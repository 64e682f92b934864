using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CarAPILib;
using ECUConfiguratorLib;

namespace ML2Mini
{
    public partial class ML2Mini : Form
    {
        /// <summary>
        /// The sequence executor reports each step of the storage in flight and its end.
        /// </summary>
        private void PrepareSequences()
        {
            SubscribeSequenceStep(sequenceExecutor, new _ISequenceExecutorEvents_OnSequenceStepEventHandler(PostStepUpdate));
            SubscribeSequenceComplete(sequenceExecutor, new _ISequenceExecutorEvents_OnSequenceCompleteEventHandler(PostResultUpdate));
        }

        private void StopSequences()
        {
            UnsubscribeSequenceStep(sequenceExecutor, new _ISequenceExecutorEvents_OnSequenceStepEventHandler(PostStepUpdate));
            UnsubscribeSequenceComplete(sequenceExecutor, new _ISequenceExecutorEvents_OnSequenceCompleteEventHandler(PostResultUpdate));
        }

        /// <summary>
        /// The connection reports its state, and each response parameter of the selected type's
        /// group that has an element of that id on the help page shows its live value there,
        /// keyed by its tag.
        /// </summary>
        private void ConfigureConnection()
        {
            SubscribeConnectionStateChanged(connectionControl, new _IConnectionControlEvents_OnChangeConnectionStateEventHandler(PostProgressUpdate));
            object document = GetBrowserDocument(PreviewBrowser);
            foreach (object parameter in GetResponseParameters())
            {
                HtmlElement element = document == null ? null : (HtmlElement)GetElementById(document, GetAbbreviation(parameter));
                if (element == null)
                    continue;
                int tag = GetParameterCount(pageEntries);
                SetResponseTag(parameter, tag);
                PageEntry job = new PageEntry();
                job.Response = element;
                pageEntries[tag] = job;
                SubscribeValueChanged(parameter, new _IResponseParameterEvents_OnChangeValueEventHandler(SetPageValue));
                AddResponseListener(parameter, this);
            }
        }

        private void ClearSequences()
        {
            UnsubscribeConnectionStateChanged(connectionControl, new _IConnectionControlEvents_OnChangeConnectionStateEventHandler(PostProgressUpdate));
            foreach (object parameter in GetResponseParameters())
            {
                if (!IsListened(parameter))
                    continue;
                UnsubscribeValueChanged(parameter, new _IResponseParameterEvents_OnChangeValueEventHandler(SetPageValue));
                RemoveResponseListener(parameter, this);
            }
            pageEntries.Clear();
        }

        /// <summary>
        /// The response parameters of the protocol's group named by the selected type's help path.
        /// </summary>
        private List<object> GetResponseParameters()
        {
            List<object> parameters = new List<object>();
            object group = FindGroup(GetGroupsList(GetParameters(GetProtocol(carApi.protocolManager))), GetItemHelpPath(EcuTypeComboBox.SelectedItem));
            if (group == null)
                return parameters;
            object units = GetUnitsList(group);
            for (uint i = 0; i < GetUnitsListCount(units); i++)
            {
                object unit = GetUnitFromList(units, i);
                for (uint j = 0; j < GetUnitCount(unit); j++)
                    parameters.Add(GetChildItem(unit, j));
            }
            return parameters;
        }

        /// <summary>
        /// Run when the drop-down closes: a group header or a disabled type gives way to the next
        /// usable type from it, wrapping round. With no usable type the selection stays, and an
        /// empty one takes the first entry, so it is never left empty.
        /// </summary>
        private sealed class ComboSelectionHandler
        {
            public object sender;

            public void ResetComboSelection()
            {
                ComboBox comboBox = (ComboBox)sender;
                ComboBoxItem item = (ComboBoxItem)comboBox.SelectedItem;
                if (item != null && item.IsSelectable)
                    return;
                int count = comboBox.Items.Count;
                int start = Math.Max(comboBox.SelectedIndex, 0);
                for (int i = 0; i < count; i++)
                {
                    ComboBoxItem candidate = (ComboBoxItem)comboBox.Items[(start + i) % count];
                    if (candidate.IsSelectable)
                    {
                        comboBox.SelectedItem = candidate;
                        return;
                    }
                }
                if (item == null && count > 0)
                    comboBox.SelectedIndex = 0;
            }
        }
    }
}
