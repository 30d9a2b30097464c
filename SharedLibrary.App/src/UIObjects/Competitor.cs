/*
 * Links one Person to the row of controls that shows and edits it.
 */
using System.Windows;
using System.Windows.Controls;

using SharedLibrary.BusinessObjects;

namespace SharedLibrary.UIObjects {
    public class Competitor {
        public Person person;
        public Label idLabel;
        public TextBox nameTextBox;
        public ComboBox divisionComboBox;
        public CheckBox majorCheckBox;
        public Button removeButton;
    }
}
