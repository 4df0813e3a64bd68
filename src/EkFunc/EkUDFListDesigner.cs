/*
 * Adds design-time support to the function list component. A single cached verb opens an editor
 * form for the list, or brings forward the one already open, which is remembered on the list
 * itself. Initialize subscribes to the host's change, selection and designer-event services and
 * caches several other services. Dispose removes those handlers. Unless the host is still loading,
 * it also detaches every report that points at this list and destroys the list's function
 * components.
 */
namespace EkFunc;

using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using EkFuncListForm;

public class EkUDFListDesigner : ComponentDesigner {
	internal DesignerVerbCollection actions;
	public IComponentChangeService changeService;
	public IDesignerEventService eventService;
	public IDesignerHost host;
	public IDesignerOptionService optionService;
	public IEventBindingService eventBindingService;
	public IReferenceService referenceService;
	public ISelectionService selectionService;

	public void ChangeFunctions (object sender,EventArgs e) {
		// ShadowProperties returns the designer's stored value for Functions or, if none is
		// stored, the component's own property. The list is then reached through the collection's
		// back reference.
		var FunctionList = (ShadowProperties["Functions"] as EkUDFCollection).EkUDFList;
		if (FunctionList.DesignerForm != null) {
			FunctionList.DesignerForm.Activate();
		} else {
			var EditorForm = new FunctionsForm();
			EditorForm.ParentComponent = FunctionList;
			(EditorForm.ParentComponent as EkUDFList).DesignerForm = EditorForm;
			EditorForm.OwnerDesigner = this;
			EditorForm.Text = EditorForm.ParentComponent.ToString() + " Functions";
			EditorForm.Show();
		}
	}

	[Browsable(false)]
	public override DesignerVerbCollection Verbs {
		get {
			// The verb collection is built once on first access and reused afterwards, so the verb
			// and its handler are not duplicated.
			if (actions == null) {
				actions = new DesignerVerbCollection();
				actions.Add(new DesignerVerb("Functions ...",ChangeFunctions));
			}
			return actions;
		}
	}

	public EkUDFListDesigner () {
	}
	internal void eventService_ActiveDesignerChanged (object sender, ActiveDesignerEventArgs e) {
		if (e.NewDesigner == null) {
			return;
		}
		_ = e.NewDesigner;
	}

	internal void ChangeService_ComponentChanged (object sender,ComponentChangedEventArgs e) {
		string.Format("{0}, {1}",e.Component,e.Member);
	}

	internal void ChangeService_ComponentAdded (object sender,ComponentEventArgs e) {
	}

	internal void ChangeService_ComponentRemoved (object sender,ComponentEventArgs e) {
	}

	internal void ChangeService_ComponentRemoving (object sender,ComponentEventArgs e) {
	}

	internal void selectionService_SelectionChanged (object sender,EventArgs e) {
	}

	internal void InitializeServices () {
		//Get the componentchangeservice, needed to track changes in the designer
		changeService = (IComponentChangeService)GetService(typeof(IComponentChangeService));
		if (changeService != null) {
			changeService.ComponentChanged += ChangeService_ComponentChanged;
			changeService.ComponentAdded += ChangeService_ComponentAdded;
			changeService.ComponentRemoved += ChangeService_ComponentRemoved;
			changeService.ComponentRemoving += ChangeService_ComponentRemoving;
		}
		//Get the selectionservice, needed to track selection changes
		selectionService = (ISelectionService)GetService(typeof(ISelectionService));
		if (selectionService != null) {
			selectionService.SelectionChanged += selectionService_SelectionChanged;
		}
		//Get the designereventservice, needed to know when the designer is loaded
		eventService = (IDesignerEventService)GetService(typeof(IDesignerEventService));
		if (eventService != null) {
			eventService.ActiveDesignerChanged += eventService_ActiveDesignerChanged;
		}
		host = (IDesignerHost)GetService(typeof(IDesignerHost));
		//Get the optionservice to access designeroptions
		optionService = (IDesignerOptionService)GetService(typeof(IDesignerOptionService));
		//Get the eventbindingservice, needed to access events
		eventBindingService = (IEventBindingService)GetService(typeof(IEventBindingService));
		//Get the referenceservice, needed to resolve references (eg. External objects that cannot be resolved normally)
		referenceService = (IReferenceService)GetService(typeof(IReferenceService));
	}

	protected override void Dispose (bool disposing) {
		if (disposing) {
			// Cleanup is skipped while the host is loading, so disposing during a load leaves
			// reports and functions untouched.
			if (!host.Loading) {
				ClearCyleTecReferences();
			}
			if (changeService != null) {
				//Unregister the ComponentChangeService events
				changeService.ComponentChanged -= ChangeService_ComponentChanged;
				changeService.ComponentAdded -= ChangeService_ComponentAdded;
				changeService.ComponentRemoved -= ChangeService_ComponentRemoved;
				changeService.ComponentRemoving -= ChangeService_ComponentRemoving;
			}
			if (eventService != null) {
				//Unregister the DesignerEventService event
				eventService.ActiveDesignerChanged -= eventService_ActiveDesignerChanged;
			}
			if (selectionService != null) {
				selectionService.SelectionChanged -= selectionService_SelectionChanged;
			}
		}
		base.Dispose(disposing);
	}

	public override void Initialize (IComponent component) {
		base.Initialize(component);
		// Services are fetched only after the base has bound the component, because GetService
		// goes through the component's site.
		InitializeServices();
	}

	internal void ClearCyleTecReferences () {
		if (referenceService == null) {
			return;
		}
		var UDFC = ShadowProperties["Functions"] as EkUDFCollection;
		var UDFL = UDFC.EkUDFList;
		// Every EkBaseReport known to the reference service is checked. Those whose UDFList equals
		// this list are set to null, so none is left pointing at the list being removed.
		var References = referenceService.GetReferences(typeof(AldaTec.EkBaseReport));
		var RefCount = References != null ? References.Length : 0;
		for (var RefIndex = 0; RefIndex < RefCount; RefIndex++) {
			if (object.Equals((References[RefIndex] as AldaTec.EkBaseReport).UDFList,UDFL)) {
				(References[RefIndex] as AldaTec.EkBaseReport).UDFList = null;
			}
		}
		//Destroy the UDFC
		var FuncCount = UDFC.Count;
		for (var FuncIndex = 0; FuncIndex < FuncCount; FuncIndex++) {
			// Destroying each function through the host also removes it from the design container
			// along with the list.
			host.DestroyComponent(UDFC[FuncIndex]);
		}
	}
}
