/* CysaVik client script: the functions the web part, its tool part and the layouts pages call. */

var CC_PLUS_IMAGE = "/_layouts/images/plus.gif";
var CC_MINUS_IMAGE = "/_layouts/images/minus.gif";

function ccById(id) {
    if (!id) return null;
    if (typeof id !== "string") return id;
    return document.getElementById(id);
}

function ccShow(el, visible) {
    if (el) el.style.display = visible ? "" : "none";
}

/* ---- web part: diagram callbacks ---- */

/* Result of the CreateDiagram callback; context is the diagram cell's id. */
function createDiagram(result, context) {
    var cell = ccById(context);
    if (cell) cell.innerHTML = result;
}

/* Result of the ExpandNodeFromServer callback; context is "level|containerId|buttonId|rootConnectorId". */
function expandNode(result, context) {
    var parts = String(context).split("|");
    var containerId = parts[1], buttonId = parts[2], connectorId = parts.length > 3 ? parts[3] : "";
    var container = ccById(containerId);
    if (container) {
        // the container is the row under the node; its cell takes the reports' table
        var target = container.tagName === "TR" && container.cells.length > 0 ? container.cells[0] : container;
        target.innerHTML = result;
        ccShow(container, true);
    }
    var button = ccById(buttonId);
    if (button) {
        button.src = CC_MINUS_IMAGE;
        var link = button.parentNode;
        if (link) {
            link.onclick = function () { expandCollapseSubordinates(containerId, buttonId, connectorId); return false; };
        }
    }
    ccShow(ccById(connectorId), true);
}

/* Shows or hides a node's subordinates; also called with no arguments from the link's href. */
function expandCollapseSubordinates(containerId, buttonId, rootConnectorId) {
    if (!containerId) return;
    var container = ccById(containerId);
    if (!container) return;
    var show = container.style.display === "none";
    ccShow(container, show);
    ccShow(ccById(rootConnectorId), show);
    var button = ccById(buttonId);
    if (button) button.src = show ? CC_MINUS_IMAGE : CC_PLUS_IMAGE;
}

/* A tree node was clicked: remember it, mark it and run the diagram callback for it. */
function selectNode(nodeId, hiddenFieldId, callbackScript) {
    var hidden = ccById(hiddenFieldId);
    if (hidden) {
        var previous = ccById(hidden.value);
        if (previous) previous.className = previous.className.replace(/\s*cc-oc-selectedTreeNode/g, "");
        hidden.value = nodeId;
    }
    var node = ccById(nodeId);
    if (node && node.className.indexOf("cc-oc-selectedTreeNode") < 0) node.className += " cc-oc-selectedTreeNode";
    if (callbackScript) eval(callbackScript);
}

function CCValidateSearchBox(textBoxId, message) {
    var box = ccById(textBoxId);
    if (!box || box.value.replace(/^\s+|\s+$/g, "") === "") {
        alert(message);
        return false;
    }
    return true;
}

/* Scales a profile picture to fit in width x height, keeping its proportions. */
function resizeProfileImageCore(imageId, width, height) {
    var img = ccById(imageId);
    if (!img || !img.width || !img.height) return;
    var ratio = Math.min(width / img.width, height / img.height);
    if (ratio < 1) {
        img.width = Math.round(img.width * ratio);
        img.height = Math.round(img.height * ratio);
    }
}

/* Prints the chart table in a window of its own. */
function PrintToPrinter(tableId, windowName) {
    var table = ccById(tableId);
    if (!table) return;
    var links = document.getElementsByTagName("link"), head = "";
    for (var i = 0; i < links.length; i++) {
        if (links[i].rel === "stylesheet") head += '<link rel="stylesheet" type="text/css" href="' + links[i].href + '" />';
    }
    var win = window.open("", windowName);
    win.document.write("<html><head>" + head + "</head><body>" + table.outerHTML + "</body></html>");
    win.document.close();
    win.focus();
    win.print();
}

function OpenPopUp(url, windowName) {
    window.open(url, windowName, "resizable=yes,scrollbars=yes,width=800,height=600");
}

/* Presence icon of the diagram: uses SharePoint's presence script when the page has it. */
function IMNRC_Custom(sipAddress) {
    if (typeof IMNRC === "function") IMNRC(sipAddress);
}

/* ---- tool part ---- */

function ShowHideGroupToolPart(row, image, hiddenFieldId) {
    if (!row) return;
    row = ccById(row);
    var show = row.style.display === "none";
    ccShow(row, show);
    image = ccById(image);
    if (image) image.src = show ? CC_MINUS_IMAGE : CC_PLUS_IMAGE;
    var hidden = ccById(hiddenFieldId);
    if (hidden) hidden.value = show ? "1" : "0";
}

function ShowHideGroupEditorToolPart(row, image, hiddenFieldId, peopleEditorId) {
    if (!row) return;
    ShowHideGroupToolPart(row, image, hiddenFieldId);
    var editor = ccById(peopleEditorId);
    if (editor) ccShow(editor, ccById(row).style.display !== "none");
}

/* Print and save-as-image need the toolbar. */
function chkShowtoolChanged(showToolBarId, saveAsImageId, printId) {
    var toolbar = ccById(showToolBarId);
    var others = [ccById(saveAsImageId), ccById(printId)];
    for (var i = 0; i < others.length; i++) {
        if (!others[i] || !toolbar) continue;
        others[i].disabled = !toolbar.checked;
        if (!toolbar.checked) others[i].checked = false;
    }
}

/* The warning users are edited only while friendly error messages are on. */
function chkEnableFriendleErrorMessageChanged(checkBoxId, peopleEditorId, textBoxId) {
    var check = ccById(checkBoxId);
    if (!check) return;
    var fields = [ccById(peopleEditorId), ccById(textBoxId)];
    for (var i = 0; i < fields.length; i++) {
        if (fields[i]) fields[i].disabled = !check.checked;
    }
}

/* ---- create view page ---- */

function ccTrim(value) {
    return value ? value.replace(/^\s+|\s+$/g, "") : "";
}

function ccIsNumber(value) {
    return /^\d+$/.test(ccTrim(value));
}

function validateControls(viewNameId, defaultViewId, unused1, personId, organisationId, imageCheckId, imageWidthId,
                          destinationListId, personEditorId, unused2, cardWidthId, cardFixedId) {
    var name = ccById(viewNameId);
    if (name && ccTrim(name.value) === "") {
        alert("Please enter a view name.");
        name.focus();
        return false;
    }
    var person = ccById(personId), personEditor = ccById(personEditorId);
    if (person && person.checked && personEditor && personEditor.style.display !== "none" && ccTrim(personEditor.value) === "") {
        alert("Please select a person.");
        return false;
    }
    var imageCheck = ccById(imageCheckId), imageWidth = ccById(imageWidthId);
    if (imageCheck && imageCheck.checked && imageWidth) {
        var width = parseInt(imageWidth.value, 10);
        if (!ccIsNumber(imageWidth.value) || width < 20 || width > 200) {
            alert("Please enter a picture width between 20 and 200.");
            imageWidth.focus();
            return false;
        }
    }
    var cardFixed = ccById(cardFixedId), cardWidth = ccById(cardWidthId);
    if (cardFixed && cardFixed.checked && cardWidth && (!ccIsNumber(cardWidth.value) || parseInt(cardWidth.value, 10) <= 0)) {
        alert("Please enter a people card width.");
        cardWidth.focus();
        return false;
    }
    var destination = ccById(destinationListId);
    if (destination && destination.options.length === 0) {
        alert("Please select at least one property to display.");
        return false;
    }
    return true;
}

function ConfirmForDelete() {
    return confirm("Are you sure you want to delete this view?");
}

/* Writes the values of a list box, joined by "~", into a hidden field. */
function ccStoreListValues(listId, hiddenFieldId) {
    var list = ccById(listId), hidden = ccById(hiddenFieldId);
    if (!list || !hidden) return;
    var values = [];
    for (var i = 0; i < list.options.length; i++) values.push(list.options[i].value);
    hidden.value = values.join("~");
}

function ccMoveSelected(fromId, toId, keepMandatory) {
    var from = ccById(fromId), to = ccById(toId);
    if (!from || !to) return 0;
    var moved = 0;
    for (var i = 0; i < from.options.length; i++) {
        var option = from.options[i];
        if (!option.selected) continue;
        if (keepMandatory && /\s\*$/.test(option.text)) continue;
        to.options[to.options.length] = new Option(option.text, option.value);
        from.remove(i);
        i--;
        moved++;
    }
    return moved;
}

function AddItemToDisplayDestination(sourceId, destinationId, unused1, selectedColumnsId, displayColumnsId) {
    if (ccMoveSelected(sourceId, destinationId, false) === 0) alert("Please select a property in the available list.");
    ccStoreListValues(destinationId, selectedColumnsId);
    ccStoreListValues(sourceId, displayColumnsId);
    return false;
}

function RemoveItemFromDisplayDestination(sourceId, destinationId, unused1, selectedColumnsId, displayColumnsId) {
    if (ccMoveSelected(destinationId, sourceId, true) === 0) alert("Please select a property in the displayed list.");
    ccStoreListValues(destinationId, selectedColumnsId);
    ccStoreListValues(sourceId, displayColumnsId);
    return false;
}

function ccMoveItem(listId, hiddenFieldId, step) {
    var list = ccById(listId);
    if (!list || list.selectedIndex < 0) return;
    var index = list.selectedIndex, target = index + step;
    if (target < 0 || target >= list.options.length) return;
    var option = list.options[index], other = list.options[target];
    var text = option.text, value = option.value;
    option.text = other.text; option.value = other.value;
    other.text = text; other.value = value;
    list.selectedIndex = target;
    ccStoreListValues(listId, hiddenFieldId);
}

function MoveItemUp(listId, hiddenFieldId) { ccMoveItem(listId, hiddenFieldId, -1); }
function MoveItemDown(listId, hiddenFieldId) { ccMoveItem(listId, hiddenFieldId, 1); }

function ToggleLinkOptions(checkBoxId, optionsId) {
    var check = ccById(checkBoxId);
    if (check) ccShow(ccById(optionsId), check.checked);
}

/* The list picker: asks for the list URL and posts it back through the text box. */
function mso_launchListSmtPicker(textBoxId, webUrl, relativeWebUrl, pageClientId, pickerClientId) {
    var box = ccById(textBoxId);
    if (!box) return false;
    var url = prompt("URL of the user information list:", box.value || webUrl);
    if (url) {
        box.value = url;
        if (box.onchange) box.onchange();
    }
    return false;
}

/* ---- manage people page ---- */

/* Shows the next hidden filter block and counts it in hdnVisbleFilterCount. */
function showOneMoreBlock(containerId) {
    var container = ccById(containerId);
    if (!container) return;
    var blocks = container.getElementsByTagName("div");
    for (var i = 0; i < blocks.length; i++) {
        if (blocks[i].style.display === "none") {
            ccShow(blocks[i], true);
            var count = document.getElementById("hdnVisbleFilterCount");
            if (count) count.value = String((parseInt(count.value, 10) || 0) + 1);
            return;
        }
    }
}

/* Editing a filter block selects the filter option. */
function turnOnFilter(element) {
    var filter = document.getElementById("rbFilter");
    if (filter) filter.checked = true;
}

/* Checks or clears every check box of the grid the image heads. */
function selectAll1(image) {
    var table = image;
    while (table && table.tagName !== "TABLE") table = table.parentNode;
    if (!table) return;
    var checkAll = image.getAttribute("data-checked") !== "1";
    image.setAttribute("data-checked", checkAll ? "1" : "0");
    var inputs = table.getElementsByTagName("input");
    for (var i = 0; i < inputs.length; i++) {
        if (inputs[i].type === "checkbox") inputs[i].checked = checkAll;
    }
}
