// Video player overlay for VideoPlayerDialog: shows the live, STEL and TWA series of the video's
// hour on a plain 2D canvas, marks the playback position, and lifts the chart above the video
// controls while they are shown.

const series = [
    { key: 'live', name: 'LIVE', color: '#4fc3f7' },
    { key: 'stel', name: 'STEL', color: '#ffc107' },
    { key: 'twa', name: 'TWA', color: '#ef5350' }
];

let controlsCleanup = null;

// The video's controls show while the pointer is over it; the chart overlay then moves up
// (class controls-visible on .bottom-left).
export function initializeControlsDetection(videoElement) {
    cleanup();
    if (!videoElement) return;
    const container = videoElement.closest('.video-container') || videoElement.parentElement;
    const overlay = container ? container.querySelector('.bottom-left') : null;
    if (!overlay) return;

    let timer = null;
    const show = () => {
        overlay.classList.add('controls-visible');
        clearTimeout(timer);
        timer = setTimeout(() => { if (!videoElement.paused) overlay.classList.remove('controls-visible'); }, 3000);
    };
    const hide = () => { clearTimeout(timer); if (!videoElement.paused) overlay.classList.remove('controls-visible'); };
    const events = [['mousemove', show], ['mouseenter', show], ['pause', show], ['mouseleave', hide]];
    events.forEach(([name, fn]) => videoElement.addEventListener(name, fn));
    show();

    controlsCleanup = () => {
        clearTimeout(timer);
        events.forEach(([name, fn]) => videoElement.removeEventListener(name, fn));
        overlay.classList.remove('controls-visible');
    };
}

// Draws the three series and returns the chart object that updateChartPosition gets back.
export function createChart(canvas, labels, live, stel, twa, showTimestamps) {
    const chart = {
        canvas: canvas,
        labels: labels || [],
        data: { live: live || [], stel: stel || [], twa: twa || [] },
        showTimestamps: !!showTimestamps,
        position: -1
    };
    draw(chart);
    return chart;
}

// Marks the reading at index (the one shown in the overlay); -1 marks nothing.
export function updateChartPosition(chart, index) {
    if (!chart) return;
    chart.position = index;
    draw(chart);
}

export function cleanup() {
    if (controlsCleanup) {
        controlsCleanup();
        controlsCleanup = null;
    }
}

function draw(chart) {
    const canvas = chart.canvas;
    const ctx = canvas.getContext('2d');
    const width = canvas.width;
    const height = canvas.height;
    const count = Math.max(chart.data.live.length, chart.data.stel.length, chart.data.twa.length);
    const left = 30;
    const right = 4;
    const top = 14;
    const bottom = chart.showTimestamps ? 14 : 4;
    const plotWidth = width - left - right;
    const plotHeight = height - top - bottom;

    ctx.clearRect(0, 0, width, height);
    ctx.font = '9px sans-serif';
    ctx.lineWidth = 1;

    let max = 0;
    series.forEach(s => chart.data[s.key].forEach(v => { if (v > max) max = v; }));
    if (max <= 0) max = 1;

    const x = i => left + (count > 1 ? (i / (count - 1)) * plotWidth : plotWidth / 2);
    const y = v => top + plotHeight - (v / max) * plotHeight;

    // Axes, the top value and the legend.
    ctx.strokeStyle = 'rgba(255,255,255,0.4)';
    ctx.beginPath();
    ctx.moveTo(left, top);
    ctx.lineTo(left, top + plotHeight);
    ctx.lineTo(left + plotWidth, top + plotHeight);
    ctx.stroke();
    ctx.fillStyle = '#fff';
    ctx.textBaseline = 'middle';
    ctx.textAlign = 'right';
    ctx.fillText(formatValue(max), left - 3, top);
    ctx.fillText('0', left - 3, top + plotHeight);
    ctx.textAlign = 'left';
    series.forEach((s, i) => {
        ctx.fillStyle = s.color;
        ctx.fillText(s.name, left + i * 40, 6);
    });

    series.forEach(s => {
        const values = chart.data[s.key];
        if (values.length === 0) return;
        ctx.strokeStyle = s.color;
        ctx.beginPath();
        values.forEach((v, i) => (i === 0 ? ctx.moveTo(x(i), y(v)) : ctx.lineTo(x(i), y(v))));
        if (values.length === 1) ctx.lineTo(x(0) + 1, y(values[0]));
        ctx.stroke();
    });

    const marked = chart.position >= 0 && chart.position < count;

    // With timestamps on, the time axis shows the first and last times, or the marked time.
    if (chart.showTimestamps && chart.labels.length > 0 && !marked) {
        ctx.fillStyle = '#fff';
        ctx.textBaseline = 'bottom';
        ctx.textAlign = 'left';
        ctx.fillText(chart.labels[0], left, height);
        ctx.textAlign = 'right';
        ctx.fillText(chart.labels[chart.labels.length - 1], left + plotWidth, height);
    }

    // Playback position: a vertical line at the current reading and, with timestamps on, its time.
    if (marked) {
        const px = x(chart.position);
        ctx.strokeStyle = '#fff';
        ctx.setLineDash([3, 2]);
        ctx.beginPath();
        ctx.moveTo(px, top);
        ctx.lineTo(px, top + plotHeight);
        ctx.stroke();
        ctx.setLineDash([]);
        series.forEach(s => {
            const v = chart.data[s.key][chart.position];
            if (v === undefined) return;
            ctx.fillStyle = s.color;
            ctx.beginPath();
            ctx.arc(px, y(v), 2.5, 0, 2 * Math.PI);
            ctx.fill();
        });
        if (chart.showTimestamps && chart.labels[chart.position]) {
            ctx.fillStyle = '#fff';
            ctx.textAlign = 'center';
            ctx.textBaseline = 'bottom';
            ctx.fillText(chart.labels[chart.position], Math.min(Math.max(px, left + 20), left + plotWidth - 20), height);
        }
    }
}

function formatValue(v) {
    return v >= 100 ? Math.round(v).toString() : v.toFixed(v >= 10 ? 1 : 2);
}
