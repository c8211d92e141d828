// 1OrgChart: client script of the chart's search box (linked by the web part through ScriptLink).

function OC_Element(id) {
    return typeof id == "string" ? document.getElementById(id) : id;
}

// Clears the box's prompt text on the first click.
function RemoveSearchBoxText(txtId, hdnId) {
    var txt = OC_Element(txtId), hdn = OC_Element(hdnId);
    if (txt != null && hdn != null && hdn.value != "true") {
        txt.value = "";
        hdn.value = "true";
    }
    return true;
}

// Enter in the search box starts the search (the Go image) instead of submitting the page.
function checkenter(e, goImageId) {
    e = e || window.event;
    var key = e.keyCode || e.which;
    if (key == 13) {
        var go = OC_Element(goImageId);
        if (go != null && go.onclick) {
            go.onclick();
        }
        return false;
    }
    return true;
}

// Form-wide key handler: Enter in a one-line text box does not submit the whole page.
function FireDefaultButton(e) {
    e = e || window.event;
    var key = e.keyCode || e.which;
    var target = e.target || e.srcElement;
    if (key == 13 && target != null && target.tagName == "INPUT" && (target.type == "text" || target.type == "search")) {
        return false;
    }
    return true;
}

// Marks every match of the box's text inside the chart with a span whose id starts with spanId,
// and moves between the matches ('new', 'next', 'previous'); the state is kept in the hidden
// fields (original HTML, current index, flag, count, total, next/previous flags, last text).
function SearchText(txtId, tcChartId, tdCountId, nextId, prevId, navTableId, mode, hdnOrigHtmlId, hdnIndexId, hdnOrigFlagId,
    hdnActualId, hdnTotalId, hdnNextId, hdnPrevId, hdnPrevTextId, spanId) {
    var txt = OC_Element(txtId), chart = OC_Element(tcChartId), tdCount = OC_Element(tdCountId);
    var next = OC_Element(nextId), prev = OC_Element(prevId), nav = OC_Element(navTableId);
    var hdnOrig = OC_Element(hdnOrigHtmlId), hdnIndex = OC_Element(hdnIndexId), hdnFlag = OC_Element(hdnOrigFlagId);
    var hdnActual = OC_Element(hdnActualId), hdnTotal = OC_Element(hdnTotalId), hdnNext = OC_Element(hdnNextId);
    var hdnPrev = OC_Element(hdnPrevId), hdnPrevText = OC_Element(hdnPrevTextId);
    if (txt == null || chart == null) {
        return false;
    }
    spanId = (spanId || "OrgChart_SearchSpan").replace(/^\s+|\s+$/g, "");
    var text = txt.value.replace(/^\s+|\s+$/g, "");
    if (mode == "new" || text != hdnPrevText.value) {
        if (hdnFlag.value == "true") {
            chart.innerHTML = hdnOrig.value;
        }
        hdnOrig.value = chart.innerHTML;
        hdnFlag.value = "true";
        hdnPrevText.value = text;
        var total = text == "" ? 0 : OC_MarkMatches(chart, text.toLowerCase(), spanId);
        hdnTotal.value = total;
        hdnIndex.value = total > 0 ? 1 : 0;
    }
    else if (mode == "next" && parseInt(hdnIndex.value, 10) < parseInt(hdnTotal.value, 10)) {
        hdnIndex.value = parseInt(hdnIndex.value, 10) + 1;
    }
    else if (mode == "previous" && parseInt(hdnIndex.value, 10) > 1) {
        hdnIndex.value = parseInt(hdnIndex.value, 10) - 1;
    }
    var index = parseInt(hdnIndex.value, 10), count = parseInt(hdnTotal.value, 10);
    hdnActual.value = index;
    hdnNext.value = index < count ? "true" : "false";
    hdnPrev.value = index > 1 ? "true" : "false";
    for (var i = 1; i <= count; i++) {
        var span = document.getElementById(spanId + "_" + i);
        if (span != null) {
            span.style.backgroundColor = i == index ? "#FF9632" : "#FFFF66";
            if (i == index && span.scrollIntoView) {
                span.scrollIntoView(false);
            }
        }
    }
    if (nav != null) {
        nav.style.display = "";
    }
    if (tdCount != null) {
        tdCount.innerHTML = count == 0 ? "No match" : index + " of " + count;
    }
    if (next != null) {
        next.style.display = hdnNext.value == "true" ? "" : "none";
    }
    if (prev != null) {
        prev.style.display = hdnPrev.value == "true" ? "" : "none";
    }
    return false;
}

// Wraps each case-insensitive match in the text nodes under node; returns the number of matches.
function OC_MarkMatches(node, lowerText, spanId) {
    var found = 0;
    var nodes = [];
    OC_CollectTextNodes(node, nodes);
    for (var n = 0; n < nodes.length; n++) {
        var textNode = nodes[n];
        var value = textNode.nodeValue;
        var pos = value.toLowerCase().indexOf(lowerText);
        if (pos < 0) {
            continue;
        }
        var fragment = document.createDocumentFragment();
        var start = 0;
        while (pos >= 0) {
            fragment.appendChild(document.createTextNode(value.substring(start, pos)));
            var span = document.createElement("span");
            span.id = spanId + "_" + (++found);
            span.style.backgroundColor = "#FFFF66";
            span.appendChild(document.createTextNode(value.substr(pos, lowerText.length)));
            fragment.appendChild(span);
            start = pos + lowerText.length;
            pos = value.toLowerCase().indexOf(lowerText, start);
        }
        fragment.appendChild(document.createTextNode(value.substring(start)));
        textNode.parentNode.replaceChild(fragment, textNode);
    }
    return found;
}

function OC_CollectTextNodes(node, nodes) {
    for (var child = node.firstChild; child != null; child = child.nextSibling) {
        if (child.nodeType == 3) {
            if (child.nodeValue.replace(/\s+/g, "") != "") {
                nodes.push(child);
            }
        }
        else if (child.nodeType == 1 && child.tagName != "SCRIPT" && child.tagName != "STYLE" && child.tagName != "INPUT") {
            OC_CollectTextNodes(child, nodes);
        }
    }
}
