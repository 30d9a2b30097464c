/*
 * Links one Result to the controls of its row: the editable time and result text, and the labels
 * that show the computed values.
 */
using System.Windows;
using System.Windows.Controls;

using SharedLibrary.BusinessObjects;

namespace SharedLibrary.UIObjects {
    public class StageResult {
        public Result result;
        public Label competitor;
        public TextBox time;
        public TextBox resultText;
        public Label shots;
        public Label a;
        public Label c;
        public Label d;
        public Label miss;
        public Label ns;
        public Label plate;
        public Label proc;
        public Label pts;
        public Label hf;
    }
}
