// Binds every input with data-prop="Name" or "Object.Name" to that property of
// window.external.Settings (X86toXR_Settings), read on load and written on change.
function x86toxrTarget(prop) {
	var obj = window.external.Settings, parts = prop.split(".");
	for (var i = 0; i < parts.length - 1; i++)
		obj = obj[parts[i]];
	return { obj: obj, name: parts[parts.length - 1] };
}
function x86toxrLoad() {
	var inputs = document.getElementsByTagName("input");
	for (var i = 0; i < inputs.length; i++) {
		var input = inputs[i], prop = input.getAttribute("data-prop");
		if (!prop)
			continue;
		try {
			var t = x86toxrTarget(prop);
			if (input.type == "checkbox")
				input.checked = t.obj[t.name];
			else
				input.value = t.obj[t.name] == null ? "" : t.obj[t.name];
		} catch (e) {
			window.external.logError(prop + ": " + e.message);
		}
		input.onchange = x86toxrStore;
	}
}
function x86toxrStore() {
	var t = x86toxrTarget(this.getAttribute("data-prop"));
	try {
		t.obj[t.name] = (this.type == "checkbox") ? this.checked : this.value;
		if (this.type != "checkbox")
			this.value = t.obj[t.name];
	} catch (e) {
		window.external.logError(this.getAttribute("data-prop") + ": " + e.message);
	}
}
