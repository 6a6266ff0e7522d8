/*
 * Accepts dragged SQL or web-service objects, runs the add-entity wizard on them, and places each
 * resulting entity on a scrollable canvas as a SchemaObject control. Dropped entities and those
 * passed to AddToCanvasDirect are also added to Project.Current.Entities and announced through
 * EntityAdded. When no SystemProperties exist yet, the entity being added seeds them. Closing a
 * SchemaObject removes its associations and its entity from the project, then removes the control.
 * Clear drives that close path for every SchemaObject and then resets the system properties.
 * GetDesignView reads back each placed entity's name, position and size.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using DatabaseSchema.SqlSchemaNavigator;
using Belverel.BDC.Common;
using Belverel.BDC.Studio.Wizards.AddEntity;

namespace Belverel.BDC.Studio.Controls {
    public class DesignCanvas : System.Windows.Forms.UserControl
    {
            private IContainer components;
            private Label label1;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) components.Dispose(); 
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            //
            // label1
            //
            this.label1.BackColor = System.Drawing.Color.FromArgb(255, 255, 192);
            this.label1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label1.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(15, 12);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(771, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "Drag Database Objects Here to Design Your Business Data Catalog";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            //
            // DesignCanvas
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "DesignCanvas";
            this.Size = new System.Drawing.Size(799, 433);
            this.ResumeLayout(false);

        }





        /// <summary>
        /// Unlike a standard EventHandler, this delegate also passes the added entity to
        /// subscribers.
        /// </summary>
        public delegate void EntityEventHandler(object sender, EventArgs e, Entity entity);

        /// <summary>
        /// Backing delegate for EntityAdded; it stays null while nobody is subscribed.
        /// </summary>
        private EntityEventHandler EntityEvent;

        public event EntityEventHandler EntityAdded {
            add { this.EntityEvent += value; }
            remove { this.EntityEvent -= value; }
        }

        public DesignCanvas() {
            InitializeComponent();

            // AllowDrop must be true, or DragOver and DragDrop are never raised.
            this.AllowDrop=true;
            this.DragOver+=new DragEventHandler(DesignCanvas_DragOver);
            this.DragDrop+=new DragEventHandler(DesignCanvas_DragDrop);

            //Trick to get the Canvas to scroll
            var l = new Label();
            // AutoScroll sizes the scroll range to cover all child controls, so this empty label
            // at (4000,4000) keeps the canvas scrollable that far even when no entities are
            // present.
            l.Location = new Point(4000,4000);
            this.Controls.Add(l);
        }

        private void DesignCanvas_DragDrop(object sender, DragEventArgs e) {
            // SQL objects are checked first, so data that carries both types goes down this branch
            // only.
            if (e.Data.GetDataPresent(typeof(SqlObjectEntity))) {
                var sqlObject = e.Data.GetData(typeof(SqlObjectEntity)) as SqlObjectEntity;

                if (sqlObject!=null) {
                    // The wizard is disposed once its dialog closes; nothing is added unless it
                    // returns OK and its controller holds an Entity.
                    using (var wiz = new AddEntityWizard(sqlObject)) {
                        if (wiz.ShowDialog(this)==DialogResult.OK) {
                            var controller = wiz.SharedData as AddEntityController;

                            if (controller!=null && controller.Entity!=null) {
                                // The first entity added to a project without system properties is
                                // used to create them.
                                if (Project.Current.SystemProperties==null) {
                                    Project.Current.SystemProperties = new SystemProperties(controller.Entity);
                                }

                                SchemaObject obj = new SchemaObject(controller.Entity);
                                // e.X and e.Y are screen coordinates; converting them places the
                                // new object under the cursor on the canvas.
                                obj.Location = this.PointToClient(new Point(e.X,e.Y));
                                // Subscribing here lets obj_Close take the object off the canvas
                                // and out of the project later.
                                obj.Close+=new EventHandler(obj_Close);
                                this.Controls.Add(obj);

                                Project.Current.Entities.Add(controller.Entity);

                                OnEntityAdded(EventArgs.Empty,controller.Entity);
                            }
                        }
                    }
                }
            }
            else if (e.Data.GetDataPresent(typeof(WsObjectEntity))) {
                // Same steps as the SQL branch, for a web-service method.
                var method = e.Data.GetData(typeof(WsObjectEntity)) as WsObjectEntity;

                if (method!=null) {
                    using (var wiz = new AddEntityWizard(method)) {
                        if (wiz.ShowDialog(this)==DialogResult.OK) {
                            var controller = wiz.SharedData as AddEntityController;

                            if (controller!=null && controller.Entity!=null) {
                                if (Project.Current.SystemProperties==null) {
                                    Project.Current.SystemProperties = new SystemProperties(controller.Entity);
                                }

                                SchemaObject obj = new SchemaObject(controller.Entity);
                                obj.Location = this.PointToClient(new Point(e.X,e.Y));
                                obj.Close+=new EventHandler(obj_Close);
                                this.Controls.Add(obj);

                                Project.Current.Entities.Add(controller.Entity);

                                OnEntityAdded(EventArgs.Empty,controller.Entity);
                            }
                        }
                    }
                }
            }
        }

        private void DesignCanvas_DragOver(object sender, DragEventArgs e) {
            // Only the two supported types get a Copy effect; other data leaves Effect unchanged.
            if (e.Data.GetDataPresent(typeof(SqlObjectEntity))) {
                e.Effect=DragDropEffects.Copy;
            }
            else if (e.Data.GetDataPresent(typeof(WsObjectEntity))) {
                e.Effect=DragDropEffects.Copy;
            }
        }

        /// <summary>
        /// Senders that are not SchemaObject are ignored.
        /// </summary>
        private void obj_Close(object sender, EventArgs e) {
            SchemaObject obj = sender as SchemaObject;

            if (obj != null) {
                //We also need to remove any relationships to this entity
                Project.Current.RemoveAssociations(obj.TheEntity);

                // Associations are removed first, while the entity is still in the project.
                Project.Current.Entities.Remove(obj.TheEntity);

                // A new delegate instance still unsubscribes, because delegates compare equal by
                // target and method.
                obj.Close -= new EventHandler(obj_Close);
                this.Controls.Remove(obj);
            }
        }

        /// <summary>
        /// Registers the entity and raises EntityAdded before placing it at the fixed default
        /// bounds, rather than at a drop point.
        /// </summary>
        public void AddToCanvasDirect(Entity entity) {

            if (Project.Current.SystemProperties == null) {
                Project.Current.SystemProperties = new SystemProperties(entity);
            }

            Project.Current.Entities.Add(entity);

            OnEntityAdded(EventArgs.Empty, entity);

            AddToCanvas(entity, 100, 150, 175, 218);
        }

        public void AddToCanvas(Entity entity)
        {
            AddToCanvas(entity, 100, 150, 175, 218);
        }

        /// <summary>
        /// Only creates and places the control; it does not touch Project.Current, so callers
        /// register the entity themselves.
        /// </summary>
        public void AddToCanvas(Entity entity, int x, int y, int width, int height)
        {
            SchemaObject obj = new SchemaObject(entity);
            obj.Location = new Point(x, y);
            obj.Size  = new Size(width, height);
            obj.Close += new EventHandler(obj_Close);
            this.Controls.Add(obj);
        }

        public void Clear()
        {
            //Remove all the design canvas items
            var controls = this.Controls.GetEnumerator();
            // Each removal changes the collection, so Reset restarts the scan from the first
            // control. The loop ends after a full pass that finds no SchemaObject.
            while (controls.MoveNext()) {
                var ctrl = controls.Current as Control;
                if (ctrl is SchemaObject) {
                    //Let's just fire this method as it will get the object to remove itself from the canvas
                    obj_Close(ctrl, EventArgs.Empty);
                    controls.Reset();
                }
            }

            // Cleared so that the next entity added seeds new system properties.
            Project.Current.SystemProperties = null;
        }

        protected void OnEntityAdded(EventArgs e, Entity entity)
        {
            // The null check covers the case where no handler is subscribed.
            if (EntityEvent!=null) {
                EntityEvent(this,e,entity);
            }
        }

        public List<EntityLocation> GetDesignView() {
            List<EntityLocation> positions = new List<EntityLocation>();
            // Only SchemaObject controls are reported, in Controls order; the hint label and the
            // scroll filler label are skipped.
            foreach(Control ctrl in this.Controls) {
                if (ctrl is SchemaObject) {
                    positions.Add(new EntityLocation(((SchemaObject)ctrl).TheEntity.Name, ctrl.Location.X, ctrl.Location.Y, ctrl.Width, ctrl.Height));
                }
            }
            return positions;
        }
    }
}
