// 1OrgChart: client script of the chart's connector lines, menus, print and pop-ups (linked by
// the web part through ScriptLink).

function OC_Get(id) {
    return id ? document.getElementById(id) : null;
}

function OC_Top(obj) {
    var top = 0;
    for (; obj != null; obj = obj.offsetParent) {
        top += obj.offsetTop;
    }
    return top;
}

function OC_Left(obj) {
    var left = 0;
    for (; obj != null; obj = obj.offsetParent) {
        left += obj.offsetLeft;
    }
    return left;
}

function OC_Value(id) {
    var box = OC_Get(id);
    return box != null && box.value ? box.value : "";
}

// Sizes the connector lines once the chart is laid out. The five arguments are the ids of the
// web part's text boxes holding: child connectors ("vline:hline" pairs), root connectors
// ("hline1:hline2:vline:firstChildVLine[:lastChildVLine]"), people-card connectors of the lower
// levels ("hline:card") and of the first level ("vline:card"), and the root tables.
function AdjustChildrenLines(childTxtId, rootTxtId, pcChildTxtId, pcRootTxtId, rootTablesTxtId) {
    setTimeout(function () { OC_AdjustLines(childTxtId, rootTxtId, pcChildTxtId, pcRootTxtId, rootTablesTxtId); }, 10);
}

function OC_AdjustLines(childTxtId, rootTxtId, pcChildTxtId, pcRootTxtId, rootTablesTxtId) {
    var i, ids;
    // A level's vertical line runs down to the horizontal line of its last child.
    var childPairs = OC_Value(childTxtId).split(",");
    for (i = 0; i < childPairs.length; i++) {
        ids = childPairs[i].split(":");
        if (ids.length == 2) {
            var vLine = OC_Get(ids[0]), hLine = OC_Get(ids[1]);
            if (vLine != null && hLine != null) {
                var height = OC_Top(hLine) - OC_Top(vLine) + 2;
                if (height > 0) {
                    vLine.style.height = height + "px";
                }
            }
        }
    }
    // A root's card, +/- button and vertical line stand over the middle of its first and last
    // child's lines (of its card when no child is shown): each sits in an inner table, centred in
    // it, inside an outer one aligning it right, which is put at its cell's left (whatever the
    // cell's alignment) and given the width that brings it there. An entry of the root tables is
    // "firstLine:lastLine?outer:inner:card:plusOuter:plusInner:lineOuter:lineInner".
    var rootTables = OC_Value(rootTablesTxtId).split(",");
    for (i = 0; i < rootTables.length; i++) {
        var lines = rootTables[i].split("?")[0].split(":"), tables = (rootTables[i].split("?")[1] || "").split(":");
        var first = OC_Get(lines[0]), last = OC_Get(lines[1]), rootCard = OC_Get(tables[2]);
        if (rootCard == null) {
            continue;
        }
        var middle = first != null && last != null ? (OC_Left(first) + OC_Left(last) + (first.offsetWidth + last.offsetWidth) / 2) / 2
            : OC_Left(rootCard) + rootCard.offsetWidth / 2;
        for (var t = 0; t < tables.length; t += (t == 0 ? 3 : 2)) {
            var outer = OC_Get(tables[t]), inner = OC_Get(tables[t + 1]);
            if (outer != null && inner != null) {
                outer.style.marginRight = "auto";
                outer.style.width = Math.max(Math.round(middle - OC_Left(outer) + inner.offsetWidth / 2), inner.offsetWidth) + "px";
            }
        }
    }
    // Under a root, the two half lines join the root's vertical line to its first and last child.
    var rootSets = OC_Value(rootTxtId).split(",");
    for (i = 0; i < rootSets.length; i++) {
        ids = rootSets[i].split(":");
        if (ids.length != 4 && ids.length != 5) {
            continue;
        }
        var h1 = OC_Get(ids[0]), h2 = OC_Get(ids[1]), vRoot = OC_Get(ids[2]), v1 = OC_Get(ids[3]);
        var v2 = ids.length == 5 ? OC_Get(ids[4]) : v1;
        if (h1 == null || h2 == null || vRoot == null || v1 == null || v2 == null) {
            continue;
        }
        var vm = OC_Left(vRoot), x1 = OC_Left(v1), x2 = OC_Left(v2);
        var left = Math.min(x1, vm), right = Math.max(x2, vm);
        h1.style.width = Math.max(vm - left, 0) + 1 + "px";
        h2.style.width = Math.max(right - vm, 0) + 1 + "px";
    }
    // A lower level's horizontal line meets its people card half way down.
    var cardPairs = OC_Value(pcChildTxtId).split(",");
    for (i = 0; i < cardPairs.length; i++) {
        ids = cardPairs[i].split(":");
        var line = OC_Get(ids[0]), card = ids.length == 2 ? OC_Get(ids[1]) : null;
        if (line != null && card != null) {
            var shift = OC_Top(card) + card.offsetHeight / 2 - OC_Top(line);
            var margin = parseInt(line.style.marginTop || "0", 10) + shift;
            if (margin > 0) {
                line.style.marginTop = Math.round(margin) + "px";
            }
        }
    }
    // A first-level child's vertical line stands over the middle of its people card.
    var rootCards = OC_Value(pcRootTxtId).split(",");
    for (i = 0; i < rootCards.length; i++) {
        ids = rootCards[i].split(":");
        var vl = OC_Get(ids[0]), pc = ids.length == 2 ? OC_Get(ids[1]) : null;
        if (vl != null && pc != null) {
            var offset = OC_Left(pc) + pc.offsetWidth / 2 - OC_Left(vl);
            var ml = parseInt(vl.style.marginLeft || "0", 10) + offset;
            if (ml > 0) {
                vl.style.marginLeft = Math.round(ml) + "px";
            }
        }
    }
}

// Keeps "x,y" of the page's scroll position, so the page returns there after a +/- click.
function SetScrollPosition(hdnId) {
    var hdn = OC_Get(hdnId);
    if (hdn != null) {
        var x = window.pageXOffset || document.documentElement.scrollLeft || document.body.scrollLeft || 0;
        var y = window.pageYOffset || document.documentElement.scrollTop || document.body.scrollTop || 0;
        hdn.value = x + "," + y;
    }
    return true;
}

function OC_PostBack() {
    if (typeof __doPostBack == "function") {
        __doPostBack("", "");
    }
    else {
        document.forms[0].submit();
    }
}

// The view menu: posts the chosen view back as a menu action.
function View_Click(hdnViewId, hdnMenuActionId, viewId) {
    var view = OC_Get(hdnViewId), action = OC_Get(hdnMenuActionId);
    if (view != null && action != null) {
        action.value = "true";
        view.value = viewId;
        OC_PostBack();
    }
    return false;
}

function OC_ChartHtml(tcChartId) {
    var chart = OC_Get(tcChartId);
    if (chart == null) {
        return "";
    }
    return "<html><head><link rel=\"stylesheet\" type=\"text/css\" href=\"/_layouts/1033/styles/core.css\"/></head><body>"
        + "<table><tr><td align=\"center\">" + chart.innerHTML + "</td></tr></table></body></html>";
}

// Save as image: the chart's HTML goes to the server, which opens the save-image page.
function ImageConvertWebPart(tcChartId, hiddenId) {
    var hidden = OC_Get(hiddenId);
    if (hidden != null) {
        hidden.value = OC_ChartHtml(tcChartId);
        OC_PostBack();
    }
    return false;
}

// Print to printer: the chart alone in a new window, printed by the browser.
function PrintToPrinter(tcChartId, hiddenId) {
    var html = OC_ChartHtml(tcChartId);
    var hidden = OC_Get(hiddenId);
    if (hidden != null) {
        hidden.value = "";
    }
    var win = window.open("", "PrintOrgChart", "resizable=yes,scrollbars=yes,width=900,height=700");
    if (win != null) {
        win.document.open();
        win.document.write(html);
        win.document.close();
        win.focus();
        win.print();
    }
    return false;
}

function OpenNewWindow(url, name) {
    window.open(url, name, "resizable=yes,scrollbars=yes,width=800,height=600");
}

function RedirectToUrl(url) {
    window.location.href = url;
    return false;
}

function OpenPopUp(url) {
    window.open(url, "_blank", "resizable=yes,scrollbars=yes,width=700,height=550");
    return false;
}

// Internet Explorer's property-change hook on the hidden fields: nothing to do.
function hdnViewId_onpropertychange() {
    return true;
}

// Presence menu of a people card: SharePoint's own presence script, where the page has it.
function IMNRC_Custom(email) {
    if (typeof IMNRC == "function") {
        IMNRC(email);
    }
}
