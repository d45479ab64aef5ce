/*
 * Builds a standalone HTML page that shows a Google Maps map with one marker and an open label for
 * each point. BuildHtml turns the points into a JavaScript array literal, escaping names through
 * EncodeJsString and writing coordinates in the invariant culture. It then splices that array, the
 * API key and an optional click handler into the page template. In the page, initMap fits the view
 * to all markers, or keeps the fixed default center when the array is empty. With marking on, a
 * click moves a single marker and passes the coordinates to ReportCoordinates on the WebView2 host
 * object named external.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace AsignaUbicacion
{
    public static class MapHtmlBuilder
    {
        public static string BuildHtml(
            IEnumerable<(string name, double lat, double lon)> points,
            string apiKey,
            bool allowMarking)
        {
            var sb = new System.Text.StringBuilder();
            sb.Append("[");
            bool first = true;
            // The first flag keeps a comma off the front of the list, so two points give
            // "[{...},{...}]" and no points give "[]".
            foreach (var (name, lat, lon) in points)
            {
                if (!first) sb.Append(",");
                first = false;
                var jsName = EncodeJsString(name);
                // The name sits inside single quotes, so it must be escaped first. Coordinates use
                // the invariant culture because under a culture with a decimal comma, -25.26 would
                // print as "-25,26" and break the JavaScript literal.
                sb.Append("{ name:'").Append(jsName)
                  .Append("',lat:").Append(lat.ToString(CultureInfo.InvariantCulture))
                  .Append(",lng:").Append(lon.ToString(CultureInfo.InvariantCulture))
                  .Append("}");
            }
            sb.Append("]");

            // The marker is kept on window.marker, so later clicks move the same marker instead of
            // adding new ones. With marking off the page gets an empty string and the map ignores
            // clicks.
            string clickListener = allowMarking
                ? @"
      map.addListener('click', e => {
        const loc = e.latLng;
        if (window.marker) window.marker.setPosition(loc);
        else window.marker = new google.maps.Marker({ position: loc, map: map });
        window.chrome.webview.hostObjects.external.ReportCoordinates(loc.lat(), loc.lng());
      });"
                : "";

            // In this interpolated verbatim string, doubled braces come out as single literal
            // braces in the page. The {apiKey} and {sb} holes are inserted as the text they
            // contain.
            return $@"<!DOCTYPE html>
<html>
<head>
  <meta charset='utf-8'>
  <script src='https://maps.googleapis.com/maps/api/js?key={apiKey}'></script>
  <style>
    html, body {{ margin:0; padding:0; width:100%; height:100%; }}
    /* Oculta el botón de cierre de los InfoWindows */
    .gm-style .gm-style-iw button[aria-label='Close'] {{
      display: none !important;
    }}
    /* Para versiones en que no tenga aria-label */
    .gm-style .gm-style-iw button {{
      display: none !important;
    }}
  </style>
  <script>
    function initMap() {{
      const defaultCenter = {{ lat:-25.2637, lng:-57.5759 }};
      const map = new google.maps.Map(document.getElementById('map'), {{
        zoom: 12, center: defaultCenter
      }});
      const positions = {sb};
      if (positions.length > 0) {{
        const bounds = new google.maps.LatLngBounds();
        positions.forEach(pos => {{
          const marker = new google.maps.Marker({{
            position: {{ lat:pos.lat, lng:pos.lng }}, map:map
          }});
          const content = document.createElement('div');
          content.style.cssText = 'padding:4px;font-size:12px;font-weight:bold;';
          content.textContent = pos.name;
          const info = new google.maps.InfoWindow({{
            content: content,
            disableAutoPan: true
          }});
          info.open(map, marker);
          bounds.extend(marker.getPosition());
        }});
        map.fitBounds(bounds);
      }}
      {clickListener}
    }}
  </script>
</head>
<body onload='initMap()'>
  <div id='map' style='width:100%; height:100%'></div>
</body>
</html>";
        }

        /// <summary>
        /// Escapes a value for a single-quoted JavaScript string that sits inside an HTML script
        /// element. A null value throws at value.Length.
        /// </summary>
        private static string EncodeJsString(string value)
        {
            var sb = new System.Text.StringBuilder(value.Length);
            foreach (var c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\\\"); break;
                    case '\'': sb.Append("\\'"); break;
                    case '"': sb.Append("\\\""); break;
                    default:
                        if (c < 0x20 || c == '<' || c == '>' || c == '&' || c == '\u2028' || c == '\u2029')
                            sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        else
                            sb.Append(c);
                        break;
                }
            }
            return sb.ToString();
        }
    }
}
