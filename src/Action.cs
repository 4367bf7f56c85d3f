/*
 * Holds one promotion row for the list box: an id, a nick used in its catalog link, display texts,
 * a background marker and a discount string, all set by the constructor through the public
 * properties. Bindings and other code read the lower-case properties; perehod_text differs in that
 * its getter builds its text from name on every read instead of returning a stored value.
 */
namespace solrevia
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    public class Action
    {
        // Fields
        private string BackgroundColor;
        private string Description;
        private string Discount;
        private string Id;
        private string Name;
        private string Nick;
        private string Perehod_text;
        private string TimeLeft;

        // Methods
        public Action(string _id, string _nick, string _name, string _description, string _timeleft, string _backgroundcolor, string _discount)
        {
            // The constructor assigns through the properties rather than the fields, so any logic
            // in a setter also runs at construction.
            this.id = _id;
            this.nick = _nick;
            this.name = _name;
            this.description = _description;
            this.timeleft = _timeleft;
            this.backgroundcolor = _backgroundcolor;
            this.discount = _discount;
        }

        // Properties
        public string backgroundcolor
        {
            get
            {
                // Holds a marker string rather than a colour: main passes "aaa" for even rows and
                // "0" for odd rows and for the header row.
                return this.BackgroundColor;
            }
            set
            {
                this.BackgroundColor = value;
            }
        }

        public string discount
        {
            get
            {
                // Already formatted for display; main turns a max_discount of 35 into "-35%".
                return this.Discount;
            }
            set
            {
                this.Discount = value;
            }
        }

        public string description
        {
            get
            {
                return this.Description;
            }
            set
            {
                this.Description = value;
            }
        }

        public string id
        {
            get
            {
                // An id of "-1" marks the header row, and ActionListboxTemplateSelector gives that
                // row a different template.
                return this.Id;
            }
            set
            {
                this.Id = value;
            }
        }

        public string name
        {
            get
            {
                return this.Name;
            }
            set
            {
                this.Name = value;
            }
        }

        public string nick
        {
            get
            {
                // go_to_action puts nick into the catalog link as a path segment.
                return this.Nick;
            }
            set
            {
                this.Nick = value;
            }
        }

        public string perehod_text
        {
            get
            {
                // Built from name on each read, so it follows any later change to name.
                return ("Перейти к акции " + this.name);
            }
            set
            {
                this.Perehod_text = "Перейти к акции " + this.name;
            }
        }

        public string timeleft
        {
            get
            {
                return this.TimeLeft;
            }
            set
            {
                this.TimeLeft = value;
            }
        }
    }
}
